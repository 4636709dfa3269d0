/*
 * Event-argument types: one carries a settable integer PC value, the other a Started flag fixed at
 * construction.
 */
using System;

namespace Pix {
    public class PCChangeEventArgs : EventArgs {
        private int 	        pc;

        public PCChangeEventArgs(int pc) {
            this.pc         = pc ;
        }

        public int PC {
            get       { return pc ;          }
            set       { pc       = value;    }
        }
    }
 
    public class ShaderStartStopEventArgs : EventArgs {
        public bool Started;
		public ShaderStartStopEventArgs(bool started)
        {
            Started = started;
        }
    }
}
