/*
 * Describes one lead, keyed in LiteDB by LeadId. It holds owner and creator ids, type and subtype
 * as both ids and names, a location, contact details, registration values with their file names, a
 * status and dates.
 */
using LiteDB;

namespace ZenreVo.Models
{
	public class LeadsModel
	{
		[BsonId]
		public long LeadId { get; set; }
		public long UserId { get; set; }
        public long CreatedBy { get; set; }
		public string Name { get; set; }
		public long LeadSubTypeId { get; set; }
		public long LeadTypeId { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public string Mobile1 { get; set; }
		public string Mobile2 { get; set; }
		public string Landline { get; set; }
		public string EmailId { get; set; }
		public string PAN { get; set; }
		public string FSSI { get; set; }
		public string CurrentStatus { get; set; }
		/// <summary>
		/// PostedDate is kept as a string, while FSSIExpiryDate below is a nullable DateTime.
		/// </summary>
		public string PostedDate { get; set; }
		public string LeadSubType { get; set; }
		public string LeadType { get; set; }
		public string PANFileName { get; set; }
		public string FSSIFileName { get; set; }

		/// <summary>
		/// SpecializationId and FSSIExpiryDate are the only nullable value-type fields in this
		/// class.
		/// </summary>
		public string PinCode { get; set; }
        public long? SpecializationId { get; set; }
        public string PanNumber { get; set; }
        public string FSSINumber { get; set; }
        public System.DateTime? FSSIExpiryDate { get; set; }
    }
}
