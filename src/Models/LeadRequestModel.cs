/*
 * Bundles paging settings and a user id with an optional lead type id, status id and lead name.
 */
namespace ZenreVo.Models
{
	public class LeadRequestModel
	{
		public PagingParameterViewModel pagingParameterViewModel { get; set; }

		public long UserId{ get; set; }

		public long? LeadTypeId { get; set; }
		public long? StatusId { get; set; }
		public string LeadName { get; set; }
	}
}
