namespace Zenralix.Interfaces.Components.JsEnvironments.Helpers;

/// <summary>
/// Rewrites find queries in user scripts so that each query is executed.
/// </summary>
public static class CustomActionScriptHelper
{
	/**
	 * <summary>
	 * Проверяет переданный текст скрипта, имеет ли он в своём содержании запрос к CustomObject методом find.
	 *
	 * Этот метод заменяет все find, findOne, orFind на find.Run(), findOne.Run(), или orFind.Run() соответственно.
	 * Строки, содержащие raw(), iterMap( или iterEach(, не изменяются.
	 * </summary>
	 * 
	 * <param name="script">Скрипт, который нужно проанализировать</param>
	 *
	 * <returns>Текст модифицированного скрипта</returns>
	 */
	public static string PrepareCO2FindScript(string script)
	{
		// A null script comes back as null instead of throwing.
		if (script == null) return null;

		// Quick exit: a script with no find call is returned unchanged.
		if (!(script.Contains(".find(") || script.Contains(".findOne(") || script.Contains(".orFind("))) return script;

		// Each line is handled on its own, so a query that spans several lines is changed only on
		// the lines that contain a find call.
		var lines = script.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.None);
			
		for (var i = 0; i < lines.Length; i++)
		{
			if (lines[i].Contains(".raw()") || lines[i].Contains(".iterMap(") || lines [i].Contains(".iterEach("))
			{
				continue;
			}
				
			if (lines[i].Contains(".find(") || lines[i].Contains(".findOne(") || lines[i].Contains(".orFind("))
			{
				var compiled = lines[i];
				// Run is inserted before the first semicolon after the last find call. For example, a.find(x); // c
				// becomes a.find(x).Run(); // c and the rest of the line is kept.
				var findIndex = System.Math.Max(compiled.LastIndexOf(".find(", System.StringComparison.Ordinal),
					System.Math.Max(compiled.LastIndexOf(".findOne(", System.StringComparison.Ordinal), compiled.LastIndexOf(".orFind(", System.StringComparison.Ordinal)));
				var semicolonIndex = compiled.IndexOf(";", findIndex, System.StringComparison.Ordinal);

				if (semicolonIndex >= 0)
				{
					compiled = compiled.Substring(0, semicolonIndex) + ".Run()" + compiled.Substring(semicolonIndex);
				}
				else
				{
					compiled += ".Run();";
				}
				
				lines[i] = compiled;
			}
		}

		// Line endings are always rejoined as CRLF, whatever the input used.
		return string.Join("\r\n", lines);
	}
}
