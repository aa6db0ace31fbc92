/*
 * Builds a fixed loading placeholder in code: a padded white grid whose first and third rows each
 * hold a grey rounded bar at the left edge and a smaller grey shape at the right edge, with a
 * 4-unit empty row between them. The constructor creates every element once and assigns the
 * finished grid as the view's content. PlaceAt only attaches grid coordinates to each element so
 * that it can be created inline.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Streamline.Presentation.UI.Views.DataTemplates.COFormFields;

public class COFormPageSkeleton : ContentView
{
    public COFormPageSkeleton()
    {
        // Column 0 takes all remaining width and column 1 sizes to its content, so the right-hand
        // shapes keep their requested width while the left bars sit in the stretchy column. Row 1
        // receives no child and only adds the 4-unit gap between the two Auto rows.
        this.Content = new Grid
        {
            Padding = 16,
            BackgroundColor = Colors.White,
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },  
                new RowDefinition { Height = new GridLength(4) }, 
                new RowDefinition { Height = GridLength.Auto }, 
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Star }, 
                new ColumnDefinition { Width = GridLength.Auto },
            },
            Children =
            {
                // Left rounded bar
                PlaceAt(new Border
                {
                    WidthRequest = 80,
                    HeightRequest = 14,
                    StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(4) },
                    StrokeThickness = 0,
                    BackgroundColor = new Color(224, 224, 224),
                    HorizontalOptions = LayoutOptions.Start,
                }, 0, 0),
                // Right small square
                PlaceAt(new Border
                {
                    WidthRequest = 18,
                    HeightRequest = 18,
                    StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(4) },
                    StrokeThickness = 0,
                    BackgroundColor = new Color(224, 224, 224),
                    HorizontalOptions = LayoutOptions.End,
                }, 0, 1),
            
            
                // Left rounded bar
                PlaceAt(new Border
                {
                    WidthRequest = 200,
                    HeightRequest = 12,
                    StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(4) },
                    StrokeThickness = 0,
                    BackgroundColor = new Color(224, 224, 224),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                }, 2, 0),
                // Right rounded bar
                PlaceAt(new Border
                {
                    WidthRequest = 100,
                    HeightRequest = 12,
                    StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(4) },
                    StrokeThickness = 0,
                    BackgroundColor = new Color(224, 224, 224),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                }, 2, 1)
            }
        };
    }

    /// <summary>
    /// Sets the Grid.Row and Grid.Column attached properties on the border and returns the same
    /// instance, so each child can be positioned inside the Children collection initializer without
    /// separate statements.
    /// </summary>
    private static Border PlaceAt(Border border, int row, int column)
    {
        Grid.SetRow(border, row);
        Grid.SetColumn(border, column);
        return border;
    }
}
