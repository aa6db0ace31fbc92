/*
 * Builds relative storage paths for attachments under original, thumbnail and temp roots; all
 * three order the segments coId, ciId, id, fileName.
 */
using System.Diagnostics.CodeAnalysis;

namespace Zenralix.Interfaces.Components.Globals.Extensions
{
    [ExcludeFromCodeCoverage]
    public static class PathHelper
    {
        private const string FilesOriginalFolder = "files/original/";
        private const string FilesThumbFolder = "files/thumb/";
        private const string FilesTempFolder = "files/temp/";

        public static string GetOriginAttachmentSubPath(int id, int coId, int ciId, string fileName)
        {
            // Segment order differs from parameter order: id 7, coId 1, ciId 2 and "a.png" give
            // "files/original/1/2/7/a.png".
            return $"{FilesOriginalFolder}{coId}/{ciId}/{id}/{fileName}";
        }

        public static string GetThumbAttachmentSubPath(int id, int coId, int ciId, string fileName)
        {
            return $"{FilesThumbFolder}{coId}/{ciId}/{id}/{fileName}";
        }

        public static string GetTempAttachmentSubPath(int id, int coId, int ciId, string fileName)
        {
            return $"{FilesTempFolder}{coId}/{ciId}/{id}/{fileName}";
        }
    }
}
