/*
 * Wraps one string, named ImageToUpload, in an object of its own.
 */
namespace ZenreVo.Models
{
	public class ImageToUploadModel
	{
		public string ImageToUpload { get; set; }
	}
}
