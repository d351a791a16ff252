/*
 * Small value classes that each turn one printer setting into CPCL command text through an
 * internal Command property, which the label builder reads when it walks its object list. Most
 * keep their input in private fields set by a constructor and build the text on each read, and
 * most of those lines end in CRLF. Some use a -1 sentinel to mean an option is left out. Guarding
 * setters drop zero, negative or below-zero input and keep the previous value. CpclPrinterTimer
 * keeps a millisecond value and a 1/8-second count in step, and CpclPresentAt uses it to hold its
 * retract delay.
 */
using System;
using Zebra.UI;

namespace Zebra.Printing
{
    public class CpclPace
    {
        /// <summary>
        /// The selection is stored as its int value, and Command compares it against the enum
        /// members cast to int.
        /// </summary>
        private int _PaceMode;

        public CpclPace(CpclPaceSelections paceMode)
        {
            this._PaceMode = (int)paceMode;
        }

        internal string Command
        {
            get
            {
                String command = "";
                // ManualPace gives PACE and AutoPace gives AUTO-PACE. Any other selection gives NO-PACE.
                if (this._PaceMode == (int)CpclPaceSelections.ManualPace)
                {
                    command = "PACE\r\n";
                }
                else if (this._PaceMode == (int)CpclPaceSelections.AutoPace)
                {
                    command = "AUTO-PACE\r\n";
                }
                else
                {
                    command = "NO-PACE\r\n";
                }
                return command;
            }
        }
    }


    public class CpclPresentAt
    {
        // Negative or zero values may result in the label being saved of the media
        private decimal _PresentAtLength;

        /// <summary>
        /// The setter drops zero and negative lengths, so the field keeps its previous value, which
        /// is 0 for a new instance.
        /// </summary>
        private decimal PresentAtLength
        {
            get
            {
                return this._PresentAtLength;
            }
            set
            {
                if (value > 0)
                {
                    this._PresentAtLength = value;
                }
            }
        }

        /// <summary>
        /// Each instance gets its own timer. The constructor writes the count straight into
        /// Timeout125MS, so TimeoutMS becomes 125 times that count.
        /// </summary>
        private CpclPrinterTimer RetractDelay = new CpclPrinterTimer();

        public CpclPresentAt(decimal length, int retractDelayIn125MsIncrements)
        {
            this.PresentAtLength = length;
            this.RetractDelay.Timeout125MS = retractDelayIn125MsIncrements;
        }

        internal string Command
        {
            get
            {
                // Example: length 10 and delay 2 give "PRESENT-AT 10 2\r\n".
                String command =
                    "PRESENT-AT " +
                    this.PresentAtLength + " " +
                    this.RetractDelay.Timeout125MS + "\r\n";
                return command;
            }
        }
    }

    public class CpclUnitOfMeasure
    {
        private int _UOM;

        public CpclUnitOfMeasure(CpclUnitOfMeasure.In unitOfMeasure)
        {
            this._UOM = (int)unitOfMeasure;
        }

        internal String Command
        {
            get
            {
                String command = "";
                // 1, 2 and 3 map to millimeters, centimeters and inches. Every other stored value,
                // including 0, maps to IN-DOTS.
                if (this._UOM == 2)
                {
                    command = "IN-CENTIMETERS";
                }
                else if (this._UOM == 1)
                {
                    command = "IN-MILLIMETERS";
                }
                else if (this._UOM == 3)
                {
                    command = "IN-INCHES";
                }
                else
                {
                    command = "IN-DOTS";
                }
                command += "\r\n";
                return command;
            }
        }

        /// <summary>
        /// These member values are the integers that Command tests against, so renumbering them
        /// changes the emitted unit.
        /// </summary>
        public enum In
        {
            Dots = 0,
            Millimeters = 1,
            Centimeters = 2,
            Inches = 3
        }

    }


    /// <summary>
    /// CpclPrinterTimer defines 1/8 second timers for the printer.
    /// </summary>
    public class CpclPrinterTimer
    {
        /// <summary>
        /// The millisecond field keeps the exact input while the 125 ms field holds the rounded-up
        /// count, so setting 130 ms reads back as 130 and 2.
        /// </summary>
        private int _iTimeoutMS;
        private int _iTimeout125MS;

        /// <summary>
        /// Computes the number of 1/8 second printer interval from milliseconds.
        /// </summary>
        /// <returns>125 millisecond increments</returns>
        private int millisecondsTo125Milliseconds(int iMilliseconds)
        {
            // Adding 124 before integer division rounds up to whole 125 ms steps: 125 gives 1, 126
            // gives 2 and 0 gives 0.
            return (iMilliseconds + 124) / 125;
        }

        public int TimeoutMS
        {
            get
            {
                return this._iTimeoutMS;
            }
            set
            {
                this._iTimeoutMS = value;
                this._iTimeout125MS = this.millisecondsTo125Milliseconds(
                    this._iTimeoutMS);
            }
        }

        public int Timeout125MS
        {
            get
            {
                return this._iTimeout125MS;
            }
            set
            {
                this._iTimeout125MS = value;
                // In this direction the milliseconds are always an exact multiple of 125: for
                // example, 3 steps give 375 ms.
                this._iTimeoutMS = 125 * this._iTimeout125MS;
            }
        }
    }

    /// <summary>
    /// A plain holder for an orientation number with no Command of its own. The value is stored
    /// without any range check.
    /// </summary>
    public class CpclFieldOrientation
    {
        private int _Orient;

        public int Orient
        {
            get
            {
                return this._Orient;
            }
            set
            {
                this._Orient = value;
            }
        }

        public CpclFieldOrientation()
        {
        }

        public CpclFieldOrientation(int o)
        {
            this.Orient = o;
        }
    }


    /// <summary>
    /// CpclFieldCoordinate contains a start of field x Y Coordinate.
    /// </summary>
    public class CpclFieldCoordinate
    {
        private decimal _x;
        private decimal _y;

        public decimal X
        {
            get
            {
                return this._x;
            }
            set
            {
                // Values of zero or below are ignored, so a coordinate keeps its earlier value,
                // which is 0 when new. The parameterless constructor leaves both axes at 0.
                if (value > 0)
                {
                    this._x = value;
                }
            }
        }

        public decimal Y
        {
            get
            {
                return this._y;
            }
            set
            {
                if (value > 0)
                {
                    this._y = value;
                }
            }
        }

        public CpclFieldCoordinate()
        {
        }

        public CpclFieldCoordinate(decimal x, decimal y)
        {
            this.X = x;
            this.Y = y;
        }

        internal String Command
        {
            get
            {
                // Formats both numbers with the invariant culture so the decimal separator is
                // always a dot. Unlike the other Command properties here, it adds no CRLF.
                return this.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + this.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

    }


    /// <summary>
    /// CpclCountField defines the options to Count a Field which causes the 
    /// numeric in the text to increment.
    /// </summary>
    public class CpclCountField
    {
        public bool Enabled;
        public String IncrementsOf = "0";

        internal String Command
        {
            get
            {
                String command = "";
                // When the field is disabled the command is empty, so queuing the object emits
                // nothing. IncrementsOf is inserted verbatim without validation and defaults to
                // "0".
                if (Enabled)
                {
                    command = "COUNT " + IncrementsOf + "\r\n";
                }

                return command;
            }
        }
    }

    /// <summary>
    /// CpclSetMag defines the Width and Height Magnification Multipiers used by the printer.
    /// </summary>
    public class CpclSetMag
    {
        /// <summary>
        /// _Command is rebuilt on every read of Command. The defaults of 1 are replaced by the only
        /// constructor.
        /// </summary>
        private string _Command;
        private int _wMag = 1;
        private int _hMag = 1;

        public CpclSetMag(int wMag, int hMag)
        {
            _wMag = wMag;
            _hMag = hMag;
        }

        internal string Command
        {
            get
            {
                _Command = "SETMAG " + _wMag + " " + _hMag + "\r\n";
                return _Command;
            }
        }
    }



    public class CpclScalableTextRotation
    {
        private String _Command;
        /// <summary>
        /// -1 marks no rotation. The parameterless constructor leaves it at -1, and Command then
        /// returns an empty string instead of a ROTATE line.
        /// </summary>
        public int Rotate = -1;

        public CpclScalableTextRotation()
        {
        }

        public CpclScalableTextRotation(int rotation)
        {
            this.Rotate = rotation;
        }

        internal string Command
        {
            get
            {
                if (this.Rotate == -1)
                {
                    this._Command = "";
                }
                else
                {
                    this._Command = "ROTATE " + this.Rotate + "\r\n";
                }

                return this._Command;
            }
        }

    }

    /// <summary>
    /// Field Justification Types: Left(Default), Center, Right
    /// </summary>


    public class CpclFieldJustification
    {
        private int _To;
        /// <summary>
        /// -1 means no reference value. Command appends the reference only when it differs from -1,
        /// so a reference of exactly -1 is also left out.
        /// </summary>
        private decimal _Reference = -1;

        public CpclFieldJustification()
        {
            this._Reference = -1;
        }

        public CpclFieldJustification(CpclFieldJustification.To justification)
        {
            this._To = (int)justification;
            this._Reference = -1;
        }

        public CpclFieldJustification(CpclFieldJustification.To justification,
            decimal reference)
        {
            this._To = (int)justification;
            this._Reference = reference;
        }

        internal String Command
        {
            get
            {
                String command = "";
                // Example: Center with reference 100 gives "CENTER 100\r\n". Any stored value
                // other than 1 or 2 gives LEFT.
                if (this._To == 1)
                {
                    command = "CENTER";
                }
                else if (this._To == 2)
                {
                    command = "RIGHT";
                }
                else
                {
                    command = "LEFT";
                }

                if (this._Reference != -1)
                {
                    command += " " + this._Reference;
                }
                command += "\r\n";
                return command;
            }
        }

        public enum To
        {
            Left = 0,
            Center = 1,
            Right = 2
        }

    }

    public class CpclOnOutOfPaper
    {
        public enum Actions
        {
            Purge = 0,
            Wait = 1
        }

        /// <summary>
        /// The action is kept as an int. The parameterless constructor leaves it at 0, which is
        /// Purge.
        /// </summary>
        public int _OnOutOfPaperAction;
        /// <summary>
        /// Defaults to 2. The setter ignores negative counts and keeps the previous value.
        /// </summary>
        private int _MaxRetryCount = 2;

        public CpclOnOutOfPaper()
        {
        }

        public CpclOnOutOfPaper(CpclOnOutOfPaper.Actions onOutOfPaperAction)
        {
            this._OnOutOfPaperAction = (int)onOutOfPaperAction;
        }

        public CpclOnOutOfPaper(CpclOnOutOfPaper.Actions onOutOfPaperAction,
            int maxRetryCount)
        {
            this._OnOutOfPaperAction = (int)onOutOfPaperAction;
            this.MaxRetryCount = maxRetryCount;
        }

        public int MaxRetryCount
        {
            get
            {
                return this._MaxRetryCount;
            }
            set
            {
                if (value >= 0)
                {
                    this._MaxRetryCount = value;
                }
            }
        }

        internal String Command
        {
            get
            {
                // Example: Wait with 3 retries gives "ON-OUT-OF-PAPER WAIT 3\r\n". Any action
                // other than Wait yields PURGE.
                String command = "ON-OUT-OF-PAPER ";
                if (this._OnOutOfPaperAction == (int)CpclOnOutOfPaper.Actions.Wait)
                {
                    command += "WAIT ";
                }
                else
                {
                    command += "PURGE ";
                }
                command += this.MaxRetryCount + "\r\n";
                return command;
            }
        }
    }
}
