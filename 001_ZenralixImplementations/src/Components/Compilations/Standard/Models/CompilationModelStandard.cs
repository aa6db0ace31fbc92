using System.Collections.Generic;
using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Zenralix.Interfaces.Components.Compilations.Models;
using Zenralix.Interfaces.Components.Compilations.Models.Dao;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Templates.Models;
using static Zenralix.Interfaces.Components.ActivityEvents.Models.ActivityEvent;

namespace Zenralix.Implementations.Components.Compilations.Standard.Models;

/// <summary>
/// Stored compilations, and the report form each one builds: the content of its parent template
/// followed by the content of each of its action templates.
/// </summary>
public class CompilationModelStandard : ICompilationModel
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CompilationModelStandard>();

    private readonly ICompilationDao _dao;
    private readonly ITemplateModel _templateModel;

    public CompilationModelStandard(ICompilationDao dao, ITemplateModel templateModel)
    {
        _dao = dao;
        _templateModel = templateModel;
    }

    public void AddCompilation(ICompilationOrder compilation)
    {
        _dao.Insert(compilation);
    }

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public ICompilationOrder GetCompilationBy(int id)
    {
        return _dao.Get(id);
    }

    /// <summary>
    /// A new list of new fields on every call (the templates hand out copies), so events that share
    /// a compilation never share answers. Empty for an unknown compilation; a template not stored
    /// yet adds nothing.
    /// </summary>
    public List<FlexBase> Build(int compilationId)
    {
        var content = new List<FlexBase>();
        var compilation = _dao.Get(compilationId);
        if (compilation == null)
        {
            return content;
        }

        AddTemplateContent(content, compilation.Parent?.Id);
        foreach (var action in compilation.CompilationActions)
        {
            AddTemplateContent(content, action.Id);
        }

        return content;
    }

    public List<FlexBase> Build(ICompilationHead compilation)
    {
        return Build(compilation.Id);
    }

    private void AddTemplateContent(List<FlexBase> content, int? templateId)
    {
        if (templateId == null)
        {
            return;
        }

        try
        {
            content.AddRange(_templateModel.GetTemplateBy(templateId.Value)?.Content ?? new List<FlexBase>());
        }
        catch (KeyNotFoundException)
        {
            Logger.Debug($"Build: template {templateId} is not stored");
        }
    }
}
