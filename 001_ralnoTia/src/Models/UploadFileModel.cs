/*
 * Carries a single file path string.
 */
namespace ralnoTia.Models
{
    public class UploadFileModel
    {
        public string FilePath { get; set; }
    }
}
