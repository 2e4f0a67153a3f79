namespace MumiMusic
{
    /// <summary>
    /// The song that a download is about; CommonData holds the current one.
    /// </summary>
    public class SongResult
    {
    }
}
