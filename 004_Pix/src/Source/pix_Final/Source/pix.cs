using System;
using System.Collections;
using System.Windows.Forms;

namespace Pix
{
    //Global constants
    public class Globals
    {
        public const int GPUClock  = 500000000;
        public const float GPUReadsToBytes = 32.0f;
        public const float GPUBandwidthScale = 16.0f;
    }


    // this is a very very very simple class to help profile overall PIX performance.
    // It records labelled points in the code together with Environment.TickCount,
    // and a ProfileView shows the recorded data (in a listview).
    public class Profiler
    {
        /// <summary>
        /// This stays null until Initialize runs, so Add called before it throws
        /// NullReferenceException.
        /// </summary>
        static ArrayList _ProfileRecords;

        //It gets initialized at the beginning of the program, so I just hard coded it.
        public static void Initialize()
        {
            _ProfileRecords = new ArrayList();
        }
        public static void Add(string label)
        {
            // TickCount is in milliseconds since system start.
            _ProfileRecords.Add(new Profiler.Record(label, Environment.TickCount));
        }

        public struct Record
        {
            public string Name;
            public int Ticks;
            public Record(string label, int ticks)
            {
                this.Name = label;
                this.Ticks = ticks;
            }
        }

        //Calculates the difference in ticks between events as they occurred
        //and shows it in a ListView.
        public static void Populate(System.Windows.Forms.ListView list)
        {
            // -1 marks the first record, which gets an empty difference. Records at 1000 and 1250
            // show 250 on the second row.
            int previousStatementTicks = -1;
            foreach (Profiler.Record record in _ProfileRecords)
            {
                list.Items.Add(new System.Windows.Forms.ListViewItem(new string[3] {
                  record.Name,
                  record.Ticks.ToString(),
                  previousStatementTicks < 0 ? string.Empty : (record.Ticks - previousStatementTicks).ToString()}));
                previousStatementTicks = record.Ticks;
            }
        }
    }

    public class ProfileView : View
    {
        public ProfileView(PixDoc doc, MainWindow parent) : base(doc, parent) 
        {
            this.Text = "Profile View";
            
            System.Windows.Forms.ListView listView = new System.Windows.Forms.ListView()
            {
                Parent = this,
                Dock = DockStyle.Fill,
                Columns = { { "Event", -1, HorizontalAlignment.Left }, { "Time", -1, HorizontalAlignment.Right }, { "Difference", -1, HorizontalAlignment.Right } },
                View = System.Windows.Forms.View.Details
            };

            // The list is filled once at construction, so records added later do not appear.
            Profiler.Populate(listView);
        }

    }
}
