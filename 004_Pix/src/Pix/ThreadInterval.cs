namespace Pix
{
    /// <summary>
    /// From Time (ns after the capture's start) on, a hardware thread's timeline runs the OS thread Thread.
    /// </summary>
    public class ThreadInterval
    {
        public uint Thread;
        public float Time;

        public ThreadInterval( uint thread, float time )
        {
            Thread = thread;
            Time = time;
        }
    }
}
