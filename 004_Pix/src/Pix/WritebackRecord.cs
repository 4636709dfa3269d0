namespace Pix
{
    /// <summary>
    /// An event row that put work on the GPU: GPUEventOffset indexes the capture's GPU writebacks (the time the GPU finished it);
    /// a kickoff record instead holds the CPU time (CPUEnd) the work was sent to the GPU. Records sort by GPUEventOffset, a kickoff
    /// (which carries its row's) after the row's writeback.
    /// </summary>
    public class WritebackRecord : System.IComparable
    {
        public TreeGridRow Row;
        public float CPUEnd;
        public bool IsKickoff;
        public int GPUEventOffset;
        public uint ThreadID;

        public WritebackRecord( TreeGridRow row, float cpuEnd, bool isKickoff, int gpuEventOffset, uint threadID )
        {
            Row = row;
            CPUEnd = cpuEnd;
            IsKickoff = isKickoff;
            GPUEventOffset = gpuEventOffset;
            ThreadID = threadID;
        }

        public int CompareTo( object other )
        {
            int order = GPUEventOffset.CompareTo( ((WritebackRecord)other).GPUEventOffset );
            return order != 0 ? order : IsKickoff.CompareTo( ((WritebackRecord)other).IsKickoff );
        }
    }
}
