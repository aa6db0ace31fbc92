namespace Streamline.Presentation.UI.ViewModels;

/// <summary>
/// Reusable skeleton row model for dashboard grid tables.
/// </summary>
public record SkeletonRow(double C1Width, double C2Width);
