/*
 * Holds drawing attributes for trace events and a static lookup table of them. Each
 * EventDescriptor carries a block flag, two colours and a hatch style. The private static _Events
 * table keeps one inner array of descriptors per facility, and Events casts a PixFacility to int
 * to pick an inner array. Inside an inner array a descriptor is found purely by its position, and
 * the trailing comments name what each row stands for. Every row uses AliceBlue for both colours
 * and the BackwardDiagonal hatch, so the block flag is the only value that differs between rows.
 */
namespace Pix
{
    using Color = System.Drawing.Color;
    using HatchStyle = System.Drawing.Drawing2D.HatchStyle;
    using EventMap = System.Collections.Hashtable;
    using System;

    /// <summary>
    /// A mutable value type with all four fields public. Copying a descriptor into a local, or
    /// passing it by value, makes an independent copy, so edits to that copy never reach the table
    /// entry it came from.
    /// </summary>
    [CLSCompliant(false)]
    public struct EventDescriptor
    {
        /// <summary>
        /// Marks a row as a block entry. It is true on the rows commented BeginEvent, EndEvent and
        /// BeginBlock and on a later unlabelled run in the first inner array. It is false
        /// everywhere else, including all three rows of the second inner array.
        /// </summary>
        public bool _IsBlock;
        /// <summary>
        /// First of two colours. Together with _Color2 and _HatchStyle it matches the three values
        /// a System.Drawing.Drawing2D.HatchBrush is built from: a pattern and two colours.
        /// </summary>
        public Color _Color1;
        /// <summary>
        /// Second colour. Every table row sets it to AliceBlue, the same value as _Color1.
        /// </summary>
        public Color _Color2;
        /// <summary>
        /// A System.Drawing.Drawing2D hatch pattern, BackwardDiagonal in every row of the table.
        /// </summary>
        public HatchStyle _HatchStyle;

        /// <summary>
        /// Copies the four arguments into the fields in parameter order and does no checking. Every
        /// row of the static table is built through this constructor.
        /// </summary>
        public EventDescriptor( bool isBlock,
                                Color color1,
                                Color color2,
                                HatchStyle hatchStyle )
        {
            _IsBlock = isBlock;
            _Color1 = color1;
            _Color2 = color2;
            _HatchStyle = hatchStyle;
        }

        /// <summary>
        /// An instance method that reads only static data, so its result depends only on facility
        /// and is the same on any descriptor, default(EventDescriptor) included. It returns the
        /// shared inner array itself, not a copy. Assigning through the result, e.g.
        /// Events(f)[0]._IsBlock = true, therefore changes that row for every later caller.
        /// </summary>
        public EventDescriptor[] Events( PixFacility facility )
        {
            // The outer array holds two inner arrays, so only facilities whose integer value is 0
            // or 1 are accepted. Any other value, negative ones included, throws
            // IndexOutOfRangeException. Example: a facility with value 1 returns the three-row
            // array.
            return _Events[(int)facility];
        }

        /// <summary>
        /// Built once by the static initializer when the type is first used. Rows have no key but
        /// their position, so inserting or removing a row shifts the meaning of every later row in
        /// that inner array. The second inner array has three rows, indices 0 to 2.
        /// </summary>
        static EventDescriptor[][] _Events = new EventDescriptor[]
        [] { new EventDescriptor[]
        { new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),               // Default
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Trace
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Pix
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Set
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Map
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Unmap
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Thread
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Counter64
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Deferred
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Counter32
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Last + 0
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Last + 1
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Last + 2
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                   // BeginEvent
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                   // EndEvent
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                   // BeginBlock
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( true, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),
    },
    new EventDescriptor[]
    { new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Counter32 + 0
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Counter32 + 1
        new EventDescriptor( false, Color.AliceBlue, Color.AliceBlue, HatchStyle.BackwardDiagonal ),                  // Counter32 + 2
            }
         };
    }
}
