/*
 * Carries a confirm or decline answer for an id, with an optional position and the id of the user
 * who made the change.
 */
namespace ZenreVo.Models
{
    public class VisitAlongWithConfirmationModel
    {
        public long Id { get; set; }

        public bool IsConfirm { get; set; }

        public decimal? Lat { get; set; }

        public decimal? Lng { get; set; }

        public long? ModifiedBy { get; set; }
    }
}
