/*
 * Holds whether a trip has started and its start time, kept as text.
 */
namespace ZenreVo.LocalModel
{
    public class LocalUser
    {
        public bool IsStartTrip { get; set; }

        public string TripStartTime { get; set; }
    }
}
