/*
 * Keeps a rolling buffer of one channel's data events from a daily file and renders them as a
 * timeline profile image with a labelled grid. The constructor subscribes DailyOnOnGetData to the
 * file's OnGetData event. That handler filters and trims the buffer, updates MinTime, MaxValue and
 * MinValue, and then raises a change for WB. Reading WB redraws everything from the current
 * buffer, the view size and the grid settings, and rebuilds HLabels and VLabels as a side effect.
 * The handler, the WB getter and Dispose all lock on the instance, so rendering never runs while
 * the buffer is being changed or set to null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LightMVVM.ViewModels;
using PM5000ET.Core.Daily;
using PM5000ET.Core.Daily.EventFactory;
using PM5000RC.Converters.Profile;
using PM5000RC.Properties;

namespace PM5000RC.ViewModels
{
    public class ProfileViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Defaults: the window shows 5 minutes, may be set between 30 seconds and 10 minutes, and
        /// the buffer keeps 5 minutes of events. Both grid axes are split into 5 steps.
        /// </summary>
        private TimeSpan _profileLength = TimeSpan.FromMinutes(5);
        private TimeSpan _profileMaxLength = TimeSpan.FromMinutes(10);
        private TimeSpan _profileMinLength = TimeSpan.FromSeconds(30);
        private TimeSpan _bufferDepth = TimeSpan.FromMinutes(5);
        private uint _valueGridStep = 5;
        private uint _timeGridStep = 5;

        #endregion
        
        #region Props

        /// <summary>
        /// Setting a file copies its ScanSampleInterval (milliseconds) into Interval. Setting null
        /// leaves Interval unchanged.
        /// </summary>
        public DailyFile Daily
        {
            get { return _daily; }
            set
            {
                _daily = value;
                if (value != null)
                    Interval = TimeSpan.FromMilliseconds(value.ScanSampleInterval);
                RaisePropertyChanged(() => Daily);
            }
        }

        public override string DisplayName
        {
            get
            {
                // Any channel other than Gamma gets the neutron name.
                string rChanel = RChannel == TypeChanel.Gamma ? Resources.ProfileGammaName : Resources.ProfileNeutronName;

                return string.Format("{0} " + Resources.ProfileChannelName + " - {1}", rChanel, DetectorName);
            }
        }

        public TimeSpan ProfileLength
        {
            get { return _profileLength; }
            set
            {
                // Values outside [ProfileMinLength, ProfileMaxLength] are ignored silently, with
                // no change notification, so a bound control keeps showing its own value.
                if (value < ProfileMinLength || value > ProfileMaxLength) return;
                _profileLength = value;
                // Raising BufferDepth here keeps the buffer at least as long as the window, so the
                // window can fill. The BufferDepth setter itself does not enforce this.
                if (BufferDepth < value)
                    BufferDepth = value;
                // Notifying WB makes a bound view re-read the image and so redraw it with the new
                // time span.
                RaisePropertyChanged(() => WB);
                RaisePropertyChanged(() => ProfileLength);
            }
        }

        public uint ValueGridStep
        {
            get { return _valueGridStep; }
            set
            {
                _valueGridStep = value;
                RaisePropertyChanged(() => ValueGridStep);
            }
        }

        public uint TimeGridStep
        {
            get { return _timeGridStep; }
            set
            {
                _timeGridStep = value;
                RaisePropertyChanged(() => TimeGridStep);
            }
        }

        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
                RaisePropertyChanged(() => Index);
            }
        }

        public double MaxValue
        {
            get { return _maxValue; }
            set
            {
                if (_maxValue == value) return;
                _maxValue = value;
                RaisePropertyChanged(() => MaxValue);
            }
        }

        public double MinValue
        {
            get { return _minValue; }
            set
            {
                if (_minValue == value) return;
                _minValue = value;
                RaisePropertyChanged(() => MinValue);
            }
        }

        public DateTime MinTime
        {
            get { return _minTime; }
            set
            {
                if (_minTime == value) return;
                _minTime = value;
                RaisePropertyChanged(()=>MinTime);
            }
        }
        /// <summary>
        /// Read-only after construction. It stays at its default when the constructor gets a null
        /// file.
        /// </summary>
        public TypeChanel RChannel
        {
            get { return _rChannel; }
        }

        public TimeSpan Interval
        {
            get { return _interval; }
            set
            {
                _interval = value;
                RaisePropertyChanged(() => Interval);
            }
        }

        /// <summary>
        /// The view sets the size. Notifying WB redraws the image at the new size.
        /// </summary>
        public double ActualHeight
        {
            get { return _actualHeight; }
            set
            {
                _actualHeight = value;
                RaisePropertyChanged(() => WB);
                RaisePropertyChanged(() => ActualHeight);
            }
        }

        public double ActualWidth
        {
            get { return _actualWidth; }
            set
            {
                _actualWidth = value;
                RaisePropertyChanged(() => WB);
                RaisePropertyChanged(() => ActualWidth);
            }
        }

        /// <summary>
        /// Rebuilt from scratch on every read. It also reassigns HLabels and VLabels, so those
        /// arrays are only current after WB has been read.
        /// </summary>
        public DrawingImage WB
        {
            get
            {
                // Takes the same lock as DailyOnOnGetData and Dispose, so _buffer cannot change or
                // become null while it is being drawn.
                lock (this)
                {
                    
                    var eConv = new EventConverter();
                    var tConv = new TimeConverter();
                    var vConv = new ValueConverter();

                    var wb = BitmapFactory.New((int)ActualWidth, (int)ActualHeight);

                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        // The bitmap fills the plot rectangle. Grid lines, the frame and data
                        // lines are all drawn onto this bitmap, while text goes straight into the
                        // drawing context.
                        drawingContext.DrawImage(wb, new Rect(0, 0, ActualWidth, ActualHeight));

                        // For example, with width 500, TimeGridStep 5 and ProfileLength 5 minutes,
                        // vertical lines fall at x = 0, 100 … 500. They are labelled MinTime + 0,
                        // 1 … 5 minutes.
                        double stepW = ActualWidth/TimeGridStep;
                        HLabels = new string[TimeGridStep + 1];
                        for (int i = 0; i <= TimeGridStep; i++)
                        {
                            var delta = TimeSpan.FromMilliseconds(ProfileLength.TotalMilliseconds / TimeGridStep *i);
                            wb.DrawLineAa((int)(stepW * i), 0, (int)(stepW * i), (int)ActualHeight, _lineColor, 1);
                            HLabels[i] = (MinTime + delta).ToString("HH:mm:ss");
                            var text = new FormattedText((MinTime + delta).ToString("HH:mm:ss"),
                            CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Segoe UI"),
                            12, new SolidColorBrush(_textColor));
                            // Each time label is placed below the bottom edge, shifted 20 units
                            // left so it sits roughly centred on its grid line.
                            drawingContext.DrawText(text, new System.Windows.Point((int)(stepW * i) - 20, ActualHeight));
                        }
                        RaisePropertyChanged(() => HLabels);

                        // Gives ValueGridStep + 1 slots. Slot 0 is always left null because its
                        // value is zero.
                        VLabels = new string[ValueGridStep + 1];
                        for (int i = 0; i <= ValueGridStep; i++)
                        {
                            wb.DrawLineAa(0, (int)(ActualHeight - ActualHeight / ValueGridStep * i), (int)ActualWidth, (int)(ActualHeight - ActualHeight / ValueGridStep * i), _lineColor, 1);
                            // The axis top is 1.5 × MaxValue, which leaves headroom above the
                            // highest sample. For example, MaxValue 10 with 5 steps gives labels
                            // 3, 6, 9, 12, 15 from bottom to top.
                            double value = (MaxValue*1.5) / ValueGridStep * i;
                            // The zero label is skipped, but its grid line has already been drawn.
                            if (value == 0) continue;
                            VLabels[i] = value.ToString(ValuesFormat);
                            var text = new FormattedText(value.ToString(ValuesFormat),
                            CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Segoe UI"),
                            12, new SolidColorBrush(_textColor));
                            // Value labels sit 50 units left of the plot, at their grid line's
                            // height measured from the bottom.
                            drawingContext.DrawText(text, new System.Windows.Point(-50, ActualHeight - ActualHeight / ValueGridStep * i));
                        }
                        RaisePropertyChanged(() => VLabels);
                    }

                    // These four lines frame the plot. The right and bottom edges use width − 1
                    // and height − 1 so they land on the last pixel inside the bitmap.
                    wb.DrawLineAa(0,0,0,(int)ActualHeight,_textColor, 1);
                    wb.DrawLineAa(0, 0, (int)ActualWidth, 0, _textColor, 1);
                    wb.DrawLineAa((int)ActualWidth - 1, 0, (int)ActualWidth - 1, (int)ActualHeight - 1, _textColor, 1);
                    wb.DrawLineAa(0, (int)ActualHeight - 1, (int)ActualWidth - 1, (int)ActualHeight - 1, _textColor, 1);

                    // _buffer is null after Dispose or when no file was given. In that case only
                    // the grid and frame are drawn.
                    if (_buffer != null)
                        foreach (MDataEvent bufferEvent in _buffer)
                        {
                            // EventConverter supplies each event's colour.
                            var color = (Color)eConv.Convert(bufferEvent, null, null, null);
                        
                            // The time converter is given the event time, window start, width and
                            // window length to produce an x position. The value converter gets the
                            // event's values, height, MaxValue and Index to produce a y position.
                            var envTime = tConv.Convert(new object[]{bufferEvent.TimeLabel,MinTime,ActualWidth,ProfileLength},null,null,null);
                            var envValue = vConv.Convert(new object[]{bufferEvent.Values,ActualHeight,MaxValue,Index},null,null,null);
                        
                            // Each event becomes a vertical bar from the bottom edge up to its
                            // value, at its time position.
                            wb.DrawLineAa(Convert.ToInt32(envTime), (int)ActualHeight, Convert.ToInt32(envTime), Convert.ToInt32(envValue), color);
                        }
                    
                    // The result wraps the drawing, including text placed outside the plot
                    // rectangle.
                    return new DrawingImage(drawingVisual.Drawing);
                }
            }
        }

        public string ValuesFormat
        {
            get { return _valuesFormat; }
            set
            {
                _valuesFormat = value;
                RaisePropertyChanged(() => ValuesFormat);
            }
        }

        public string[] HLabels {
            get { return _hLabels; }
            set
            {
                _hLabels = value;
                RaisePropertyChanged(() => HLabels);
            }
        }

        public string[] VLabels
        {
            get { return _vLabels; }
            set
            {
                _vLabels = value;
                RaisePropertyChanged(() => VLabels);
            }
        }

        public string DetectorName
        {
            get { return _detectorName; }
            set
            {
                _detectorName = value;
                RaisePropertyChanged(() => DetectorName);
            }
        }

        public TimeSpan BufferDepth
        {
            get { return _bufferDepth; }
            set
            {
                _bufferDepth = value;
                RaisePropertyChanged(() => BufferDepth);
            }
        }
        public TimeSpan ProfileMaxLength
        {
            get { return _profileMaxLength; }
            set
            {
                _profileMaxLength = value;
                RaisePropertyChanged(() => ProfileMaxLength);
            }
        }

        public TimeSpan ProfileMinLength
        {
            get { return _profileMinLength; }
            set
            {
                _profileMinLength = value;
                RaisePropertyChanged(() => ProfileMinLength);
            }
        }
        #endregion

        #region Ctor

        /// <summary>
        /// A null file skips the subscription, buffer, channel and index setup. The profile then
        /// draws an empty grid.
        /// </summary>
        public ProfileViewModel(BaseViewModel parent, DailyFile daily, TypeChanel rChanel, int index,string detectorName)
            : base(parent)
        {
            // Gamma values are shown as whole numbers. All other channels are shown with two
            // decimals.
            switch (rChanel)
            {
                case TypeChanel.Gamma:
                    ValuesFormat = "N0";
                    break;
                default:
                    ValuesFormat = "N2";
                    break;
            }
            // The colours are set before the early return so that drawing still has them without a
            // file.
            _lineColor = Colors.LightGray;
            _textColor = Colors.WhiteSmoke;
            DetectorName = detectorName;
            if (daily == null) return;
            Daily = daily;
            Daily.OnGetData += DailyOnOnGetData;
            _buffer = new List<MDataEvent>();
            _rChannel = rChanel;
            _index = index;
        }
        #endregion

        #region Method

        /// <summary>
        /// Runs for every event the file raises. Only MDataEvent instances whose TypeChanel matches
        /// this profile are buffered.
        /// </summary>
        private void DailyOnOnGetData(object o, AbstractDailyEvent abstractDailyEvent)
        {
            lock(this)
            {
                var data = abstractDailyEvent as MDataEvent;
                if (data != null && data.TypeChanel == RChannel)
                    if (_buffer != null)
                    {
                        _buffer.Add(data);
                        
                        // Trimming drops the earliest-added event until the time span fits
                        // BufferDepth. For example, with depth 5 minutes and events at 10:00,
                        // 10:01 and 10:05:30, the 10:00 event is removed, leaving a span of 4.5
                        // minutes. A single event has span zero, so the loop always stops.
                        while (_buffer.Max(x => x.TimeLabel) - _buffer.Min(x => x.TimeLabel) > BufferDepth)
                            _buffer.RemoveAt(0);

                        // The window ends at the newest event. If less than ProfileLength is
                        // buffered, it starts at the oldest event. For example, with a 5-minute
                        // window, a buffer of 10:00–10:02 gives MinTime 10:00, and a buffer of
                        // 10:00–10:08 gives 10:03.
                        var t = _buffer.Max(x => x.TimeLabel) - ProfileLength;
                        if (t < _buffer.Min(x => x.TimeLabel))
                            MinTime = _buffer.Min(x => x.TimeLabel);
                        else
                        {
                            MinTime = t;
                        }
                        
                        // The extremes are taken from the value at Index across the whole buffer,
                        // not just the visible window.
                        MaxValue = _buffer.Max(x => x.Values[Index]);
                        MinValue = _buffer.Min(x => x.Values[Index]);
                    }

            }
            // Raised outside the lock for every incoming event, including ones filtered out. The
            // view's re-read of WB then takes the lock itself.
            RaisePropertyChanged(() => WB);
        }

        /// <summary>
        /// Unsubscribing comes first, while Daily is still set. Nulling the buffer under the lock
        /// makes a handler or render in progress finish before it disappears. Later ones then see
        /// null.
        /// </summary>
        public override void Dispose()
        {
            if (Daily!=null)
                Daily.OnGetData -= DailyOnOnGetData;
            Daily = null;
            lock (this)
                _buffer = null;
            base.Dispose();
        }

        #endregion

        #region Vars

        private DailyFile _daily;
        private TypeChanel _rChannel;
        /// <summary>
        /// Accessed only under the instance lock once the handler is subscribed.
        /// </summary>
        private List<MDataEvent> _buffer;
        private int _index;

        private double _maxValue;
        private double _minValue;
        private DateTime _minTime;

        private Color _lineColor;
        private Color _textColor;

        private double _actualHeight;
        private double _actualWidth;

        private TimeSpan _interval;

        private string _valuesFormat;

        private string _detectorName;

        private string[] _hLabels;
        private string[] _vLabels;

        private DrawingImage _wb;
        #endregion
    }

}
