/*
 * Generic envelope pairing a payload of type T with a message, status code and warning.
 */
namespace ZenreVo.Models
{
    public class ApiResponseModel<T>
    {
        public string Message { get; set; }
        public T Data { get; set; }
        public int StatusCode { get; set; }
        public string WarningMessage { get; set; }
    }
}
