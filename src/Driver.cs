namespace BrideNix
{
    /// <summary>
    /// One car on track, read from the session's DriverInfo:Drivers entries. Id is the car index.
    /// </summary>
    public class Driver
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int iRacingID { get; set; }
        public string Number { get; set; }
        public int TeamID { get; set; }
        public int isAI { get; set; }
        public string CarDirectory { get; set; }
        public string CustomExt { get; set; }
        public bool Downloaded { get; set; }
    }
}
