namespace Cubicle
{
    /// <summary>
    /// Where the song is: seconds since it began, the bar, and the beat within that bar (0 to 3).
    /// </summary>
    public class SongPosition
    {
        public float Seconds;
        public int Bar;
        public int Beat;
    }

    /// <summary>
    /// The song's clock, at 128 beats a minute and 4 beats a bar: bar 4 begins at 7.5 s and bar 8
    /// at 15 s.
    /// </summary>
    public class Song
    {
        public const float BeatsPerMinute = 128f;
        public const int BeatsPerBar = 4;

        public SongPosition Position = new SongPosition();

        public void Update(float seconds)
        {
            int beats = (int)(seconds * BeatsPerMinute / 60f);
            Position.Seconds = seconds;
            Position.Bar = beats / BeatsPerBar;
            Position.Beat = beats % BeatsPerBar;
        }
    }
}
