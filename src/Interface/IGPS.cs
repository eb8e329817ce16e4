namespace ZenreVo.Interface
{
    /// <summary>
    /// Interface pairing a boolean GPS check with a call to enable GPS.
    /// </summary>
    public interface IGps
    {
        bool GetGps();

        void EnableGps();
    }
}
