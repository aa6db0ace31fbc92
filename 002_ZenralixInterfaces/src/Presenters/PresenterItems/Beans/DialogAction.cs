/*
 * Immutable description of one dialog action: its DialogActionTypes kind, an optional title and an
 * optional callback exposed as ItemAction. The title and the callback may be null.
 */
using System;

namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans;

public class DialogAction
{
    private readonly DialogActionTypes _type;
    private readonly string? _title;
    private readonly Action? _action;

    public DialogActionTypes Type => _type;
    public string? Title => _title;
    public Action? ItemAction => _action;

    public DialogAction(DialogActionTypes type, string? title, Action? action)
    {
        _type = type;
        _title = title;
        _action = action;
    }
}
