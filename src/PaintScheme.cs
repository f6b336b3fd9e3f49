namespace BrideNix
{
    /// <summary>
    /// One paint file to fetch or already placed. Id is the service's carid; caridx is the car
    /// index told to reload once the file is in.
    /// </summary>
    public class PaintScheme
    {
        public string Id { get; set; }
        public string iRacingID { get; set; }
        public int caridx { get; set; }
        public int teamid { get; set; }
        public int isAI { get; set; }
        public string FileType { get; set; }
        public string CarDirectory { get; set; }
        public string Url { get; set; }
        public string FileLocation { get; set; }
        public string FileLocationAI { get; set; }
        public int Size { get; set; }
        public int CompressedSize { get; set; }
        public int numAttempts { get; set; }
        public bool Builder { get; set; }
        public bool Downloaded { get; set; }
    }
}
