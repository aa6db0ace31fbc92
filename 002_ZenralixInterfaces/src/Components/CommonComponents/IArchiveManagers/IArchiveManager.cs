/*
 * A single call that unpacks an archive file into a target directory.
 */
namespace Zenralix.Interfaces.Components.CommonComponents.IArchiveManagers;

public interface IArchiveManager
{
   void ExtractToDirectory(string sourceFileName,string destinationDirectoryName);
}
