/*
 * File categories: document, image, archive or application.
 */
namespace FixOS.Data
{
    public enum FileKind
    {
        Document,
        Image,
        Archive,
        Application
    }
}
