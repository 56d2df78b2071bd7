/*
 * Animates an indeterminate progress bar of dots that slide left to right across the control. A
 * Windows Forms timer ticks every 30 ms. Each tick advances every DotPosition, adds a dot when
 * needed, and invalidates so OnPaint draws each visible dot at its current position. Each
 * DotPosition is driven by wall-clock time: a two-second eased run from 0 to about 0.97, then
 * hidden for a one-second gap before repeating. Stop clears the dots, so a later Start begins
 * again from a single dot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Obrabex.Sdx.Office.Outlook.Legacy
{
    sealed class IndeterminateProgressDots : Control
    {
        private readonly List<DotPosition> _dots = new List<DotPosition>();

        private int _dotSize = 6;
        private int _dotCount = 3;
        private ProgressDotType _dotType = ProgressDotType.Round;
        private Timer _timer;
        private IContainer components;

        public IndeterminateProgressDots()
        {
            InitializeComponent();
            // Painting only in WM_PAINT with double buffering keeps the 30 ms repaints from
            // flickering.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            _timer = new Timer();
            _timer.Interval = 30;
            _timer.Tick += (m, evArgs) => updateProgress();
        }

        public void Start()
        {
            _timer.Start();
        }
        public void Stop()
        {
            _timer.Stop();
            _dots.Clear();
            Invalidate();
        }

        private void updateProgress()
        {
            // A dot is added when the list is empty, whatever DotCount is, so a DotCount of zero
            // still shows one dot. A new dot has a null Position until its first Update on the
            // next tick, and comparing null with 0.2 is false. So a dot just added cannot trigger
            // another until it has moved past 0.2.
            bool add = false;
            if (_dots.Count == 0)
            {
                add = true;
            }
            else
            {
                foreach (DotPosition item in _dots)
                {
                    item.Update();
                }
            }

            DotPosition lastdot = _dots.LastOrDefault();
            if (lastdot != null)
            {
                // A dot passes 0.2 once (1 - f)^5 falls below 0.6, at f ≈ 0.097, about 0.19 s into
                // its run, which sets the spacing between dots.
                if (lastdot.Position > 0.2 && _dots.Count < DotCount)
                {
                    add = true;
                }
            }

            if (add)
            {
                _dots.Add(new DotPosition(TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(1)));
            }

            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            pe.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            int dotSize = DotSize;

            foreach (DotPosition item in _dots)
            {
                if (item.Position.HasValue)
                {
                    // Position 0 puts the dot just off the left edge at x = -DotSize, and 1 puts
                    // it at x = Width; for width 100, size 6 and Position 0.5, x = 106 * 0.5 - 6 =
                    // 47.
                    int x = (int)((ClientRectangle.Width + dotSize) * item.Position) - dotSize;
                    Rectangle rect = new Rectangle(x, ClientRectangle.Top + ClientRectangle.Height / 2 - 3, dotSize, dotSize);

                    using (SolidBrush brush = new SolidBrush(ForeColor))
                    {
                        if (DotType == ProgressDotType.Square)
                        {
                            pe.Graphics.FillRectangle(brush, rect);
                        }
                        else
                        {
                            pe.Graphics.FillEllipse(brush, rect);
                        }
                    }
                }
            }

            pe.Graphics.SmoothingMode = SmoothingMode.Default;
            base.OnPaint(pe);
        }

        [Description("Set the number of dots to display in the progress control")]
        [Category("Appearance")]
        [DefaultValue(3)]
        public int DotCount
        {
            get
            {
                return _dotCount;
            }
            set
            {
                _dotCount = value;
                Invalidate();
            }
        }

        [Description("Set the size of the dots to display in the progress control")]
        [Category("Appearance")]
        [DefaultValue(6)]
        public int DotSize
        {
            get
            {
                return _dotSize;
            }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException("Size must be greater than Zero");
                }
                _dotSize = value;
                Invalidate();
            }
        }

        [Description("Set the type of dots to display in the progress control")]
        [Category("Appearance")]
        [DefaultValue(ProgressDotType.Round)]
        public ProgressDotType DotType
        {
            get
            {
                return _dotType;
            }
            set
            {
                // No Invalidate here, so a change shows on the next repaint, which while running
                // comes with the next tick.
                _dotType = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }

    /// <summary>
    /// Positions are computed from DateTime.Now on each Update, not counted per tick, so late timer
    /// ticks do not slow the motion.
    /// </summary>
    sealed class DotPosition
    {
        private static float easeIn(double value)
        {
            return (float)Math.Pow(value, 5);
        }

        private static float easeOut(double value)
        {
            const int min = 1;
            return (float)((min) * (Math.Pow(value - 1, 5) + min));
        }

        private readonly TimeSpan _duration;
        private readonly TimeSpan _pause = TimeSpan.Zero;
        private readonly double _frequency;
        private long _start;
        private Delay _endDelay;

        public DotPosition(TimeSpan duration, TimeSpan gap)
        {
            _duration = duration;
            _frequency = 1.0 / _duration.Ticks;
            _start = DateTime.Now.Ticks;

            _pause = gap;
        }

        public void Update()
        {
            long elapsed = DateTime.Now.Ticks - _start;
            double factor = 0.0;

            if (elapsed <= _duration.Ticks)
            {
                factor = (elapsed * _frequency);
                // At f = 0.5 the first branch gives 0.96875 / 2 ≈ 0.484 and the second gives 0.47
                // + 0.5 * 0.03125 ≈ 0.486. At f = 1 the second reaches 0.97, so a dot decelerates
                // into the middle, then accelerates to the right.
                if (factor < 0.5)
                {
                    Position = easeOut(factor) / 2.0F;
                }
                else
                {
                    Position = 0.47 + 0.5 * easeIn(factor);
                }
            }
            else
            {
                // OnPaint skips a null Position, which hides the dot. The Delay is made on the
                // first Update past the run, so the gap counts from then, and reset restarts the
                // run after it.
                Position = null;
                if (_pause != TimeSpan.Zero)
                {
                    if (_endDelay == null)
                    {
                        _endDelay = new Delay(_pause);
                    }

                    if (_endDelay.Elapsed())
                    {
                        reset();
                    }
                }
                else
                {
                    reset();
                }
            }
        }

        private void reset()
        {
            _start = DateTime.Now.Ticks;
            _endDelay = null;
        }

        public double? Position { get; private set; }

        private class Delay
        {
            private long _duration;
            private long _start;

            public Delay(TimeSpan duration)
            {
                _duration = duration.Ticks;
                _start = DateTime.Now.Ticks;
            }

            public bool Elapsed()
            {
                long end = DateTime.Now.Ticks;
                return (_start + _duration) < end;
            }
        }
    }
}
