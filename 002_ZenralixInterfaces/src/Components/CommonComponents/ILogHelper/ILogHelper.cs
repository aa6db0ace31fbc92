/*
 * Lists log file names and builds an archive path for a start and end date, both given as strings.
 */
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.CommonComponents.ILogHelper;

public interface ILogHelper
{
   string GetArchivePath(string startDate,string endDate);

   List<String> GetFileNames(string startDate,string endDate);
}
