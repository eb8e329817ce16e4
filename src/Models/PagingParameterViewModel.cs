/*
 * Holds only the page number that OrderRequestModel carries.
 */
namespace ZenreVo.Models
{
    public class PagingParameterViewModel
    {
        public int pageNumber { get; set; }
    }
}
