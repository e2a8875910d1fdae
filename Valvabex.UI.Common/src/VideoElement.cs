/*
 * Wraps a templated WPF MediaElement in a control that drives playback through a MediaTimeline
 * clock, exposing position, state, source, volume and mute as dependency properties and answering
 * the standard media commands. Each change of CurrentState, whether set directly, by a command, on
 * load or unload, or by a Source change, reaches SetMediaElementState, which builds the timeline
 * on Play and otherwise calls the clock controller to pause, resume, stop, seek or remove. While
 * the clock runs, Timeline_CurrentTimeInvalidated writes the media position back into
 * CurrentPosition under a flag, so that write does not seek; writes to CurrentPosition or
 * StartPosition from outside seek the clock. OnApplyTemplate must find the named MediaElement part
 * first, since the playback steps check for it and do nothing without it. When the timeline
 * completes or the media ends, VideoEnded is raised and the state moves to Stop.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// Represents a control that contains audio and video.
    /// </summary>
    [TemplatePart(Name = PartMediaElement, Type = typeof(MediaElement))]
    public class VideoElement : Control, INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// The template must hold a MediaElement under this name; if it is missing or of another
        /// type, the lookup in OnApplyTemplate yields null and the control never plays.
        /// </summary>
        internal const string PartMediaElement = "PART_MediaElement";
        /// <summary>
        /// Registered read-only, so only code holding this key (the private setter) can change the
        /// value, while bindings and triggers read it through the public property.
        /// </summary>
        private static readonly DependencyPropertyKey HasVideoOpenedKey = DependencyProperty.RegisterReadOnly("HasVideoOpened", typeof(bool), typeof(VideoElement), new PropertyMetadata(false));
        public static readonly DependencyProperty HasVideoOpenedProperty = HasVideoOpenedKey.DependencyProperty;
        private static readonly DependencyPropertyKey HasVideoEndedKey = DependencyProperty.RegisterReadOnly("HasVideoEnded", typeof(bool), typeof(VideoElement), new PropertyMetadata(false));
        public static readonly DependencyProperty HasVideoEndedProperty = HasVideoEndedKey.DependencyProperty;
        /// <summary>
        /// True only inside SetCurrentPosition, so OnCurrentPositionChanged can tell a clock-driven
        /// update from a caller's seek request.
        /// </summary>
        private bool _isCurrentPositionLocalyChanged;
        /// <summary>
        /// Position in seconds of media time, not relative to StartPosition; the change callback
        /// seeks the clock unless the clock itself made the change.
        /// </summary>
        public static readonly DependencyProperty CurrentPositionProperty = DependencyProperty.Register(
            "CurrentPosition", typeof(double), typeof(VideoElement),
            new UIPropertyMetadata(0.0, OnCurrentPositionChanged));


        /// <summary>
        /// Seconds into the media where playback begins and where Stop and replay return to;
        /// changing it seeks at once if a clock exists.
        /// </summary>
        public static readonly DependencyProperty StartPositionProperty = DependencyProperty.Register(
            "StartPosition", typeof(double), typeof(VideoElement),
            new UIPropertyMetadata(0.0, OnStartPositionChanged));


        /// <summary>
        /// Defaults to Manual, which SetMediaElementState treats as doing nothing.
        /// </summary>
        public static readonly DependencyProperty CurrentStateProperty = DependencyProperty.Register(
            "CurrentState", typeof(MediaState), typeof(VideoElement), new UIPropertyMetadata(MediaState.Manual, OnCurrentStateChanged));


        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(Uri), typeof(VideoElement), new UIPropertyMetadata(null, OnSourceChanged));


        /// <summary>
        /// Playing length counted from StartPosition; Forever means play to the natural end of the
        /// media.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
            "Duration", typeof(Duration), typeof(VideoElement), new UIPropertyMetadata(Duration.Forever));


        /// <summary>
        /// Volume is stepped by 0.1 and clamped to 0..1 by the volume commands; it reaches the
        /// MediaElement through the binding set in SetElementBindings.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register(
            "Volume", typeof(double), typeof(VideoElement), new UIPropertyMetadata(0.5));


        public static readonly DependencyProperty IsMutedProperty = DependencyProperty.Register(
            "IsMuted", typeof(bool), typeof(VideoElement), new UIPropertyMetadata(false));


        /// <summary>
        /// The inner element found in the template; kept through the MediaElement property so its
        /// events get hooked when assigned.
        /// </summary>
        private MediaElement _mediaElement;
        /// <summary>
        /// Non-null from InitMediaTimeline until UnInitMediaTimeline; SetMediaElementState uses it
        /// to decide between building a new timeline and controlling the existing clock.
        /// </summary>
        private MediaTimeline _timeline;

        #endregion

        #region Static Constructor

        static VideoElement()
        {
            // Makes the control look up its default style keyed by its own type, which is where
            // the template carrying the media part comes from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VideoElement), new FrameworkPropertyMetadata(typeof(VideoElement)));

            // Class bindings serve every instance; each handler gets the VideoElement as sender
            // and acts by changing CurrentState, Volume or IsMuted.
            CommandManager.RegisterClassCommandBinding(typeof(VideoElement), new CommandBinding(MediaCommands.Play, PlayCommand_Executed, PlayCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(VideoElement), new CommandBinding(MediaCommands.Pause, PauseCommand_Executed, PauseCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(VideoElement), new CommandBinding(MediaCommands.Stop, StopCommand_Executed, StopCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(VideoElement), new CommandBinding(MediaCommands.TogglePlayPause, TogglePlayPauseCommand_Executed, TogglePlayPauseCommand_CanExecute));
            // The volume and mute bindings pass no CanExecute handler, so those commands are
            // always enabled for this control.
            CommandManager.RegisterClassCommandBinding(typeof(VideoElement), new CommandBinding(MediaCommands.IncreaseVolume, IncreaseVolumeCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(VideoElement), new CommandBinding(MediaCommands.DecreaseVolume, DecreaseVolumeCommand_Executed));
            CommandManager.RegisterClassCommandBinding(typeof(VideoElement), new CommandBinding(MediaCommands.MuteVolume, MuteVolumeCommand_Executed));
        }

        #endregion

        #region .ctor

        public VideoElement()
        {
            // Load and unload apply or tear down the stored CurrentState, since state changes made
            // while not loaded are only stored.
            Loaded += VideoElement_Loaded;
            Unloaded += VideoElement_Unloaded;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets whether the media contains audio.
        /// </summary>
        public bool HasAudio => MediaElement != null && MediaElement.HasAudio;

        /// <summary>
        /// Gets whether the media contains video.
        /// </summary>
        public bool HasVideo => MediaElement != null && MediaElement.HasVideo;

        /// <summary>
        /// Gets whether this element can be paused.
        /// </summary>
        public bool CanPause => MediaElement != null && MediaElement.CanPause;

        /// <summary>
        /// Gets end position of source.
        /// </summary>
        public double EndPosition
        {
            // Falls back to 0 until the MediaElement exists and the media reports a finite natural
            // duration, which is only after opening.
            get
            {
                if (MediaElement != null)
                {
                    if (MediaElement.NaturalDuration.HasTimeSpan)
                    {
                        // With StartPosition 10 and Duration 30 s this returns 40; with Duration
                        // left at Forever it returns the media's full length.
                        if (Duration != Duration.Forever)
                        {
                            return StartPosition + Duration.TimeSpan.TotalSeconds;
                        }

                        return MediaElement.NaturalDuration.TimeSpan.TotalSeconds;
                    }
                }

                return 0;
            }
        }

        public string ElapsedTime
        {
            get
            {
                // Both values are made relative to StartPosition; with StartPosition 10,
                // CurrentPosition 75 and EndPosition 40 the text is "01:05 / 00:30".
                var currentPosition = ChangeTimeScale(CurrentPosition - StartPosition);
                var endPosition = ChangeTimeScale(EndPosition - StartPosition);
                // In the custom format "00:00" the colon is a literal, so a packed value of 105
                // prints as 01:05.
                return $"{currentPosition:00:00} / {endPosition:00:00}";
            }
        }

        /// <summary>
        /// Packs whole minutes into the hundreds and whole seconds into the last two digits, so 90
        /// becomes 130 and shows as 01:30 with the 00:00 format.
        /// </summary>
        private double ChangeTimeScale(double seconds)
        {
            // Flooring first keeps fractions out of the modulo, so 89.7 becomes 89, then 1 * 100 +
            // 29 = 129, shown as 01:29.
            seconds = Math.Floor(seconds);
            return Math.Floor(seconds / 60) * 100 + seconds % 60;
        }
        #endregion

        #region Public DependencyProperties

        /// <summary>
        /// Gets whether video opened. This is a dependency property.
        /// </summary>
        public bool HasVideoOpened
        {
            get { return (bool)GetValue(HasVideoOpenedProperty); }
            private set { SetValue(HasVideoOpenedKey, value); }
        }

        /// <summary>
        /// Gets whether the media of the source was completed playing. This is a dependency property.
        /// </summary>
        public bool HasVideoEnded
        {
            get { return (bool) GetValue(HasVideoEndedProperty); }
            private set { SetValue(HasVideoEndedKey, value); }
        }

        /// <summary>
        /// Gets or sets the current position. This is a dependency property.
        /// </summary>
        public double CurrentPosition
        {
            get { return (double)GetValue(CurrentPositionProperty); }
            set { SetValue(CurrentPositionProperty, value); }
        }

        /// <summary>
        /// Reads the property rather than e.NewValue; the seek is skipped when the write came from
        /// SetCurrentPosition.
        /// </summary>
        private static void OnCurrentPositionChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((VideoElement)sender).SetMediaElementCurrentPosition(((VideoElement)sender).CurrentPosition);
        }

        /// <summary>
        /// Gets or sets the start position. This is a dependency property.
        /// </summary>
        public double StartPosition
        {
            get { return (double)GetValue(StartPositionProperty); }
            set { SetValue(StartPositionProperty, value); }
        }

        /// <summary>
        /// Seeks to the new start even while playing, so moving StartPosition jumps playback to it.
        /// </summary>
        private static void OnStartPositionChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((VideoElement)sender).SetMediaElementCurrentPosition((double)e.NewValue);
        }

        /// <summary>
        /// Gets or sets the state of the media. This is a dependency property.
        /// </summary>
        public MediaState CurrentState
        {
            get { return (MediaState)GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }

        private static void OnCurrentStateChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var videoElement = ((VideoElement)sender);
            // Before load the new state is only stored; VideoElement_Loaded applies it later as a
            // move from Manual.
            if (videoElement.IsLoaded)
            {
                videoElement.SetMediaElementState((MediaState)e.OldValue, (MediaState)e.NewValue);
            }
        }

        /// <summary>
        /// Gets or sets media source. This is a dependency property.
        /// </summary>
        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The first assignment of a Source does nothing here; playback then starts from the
            // Loaded handler or a later Play. A replaced Source is closed and played again so
            // InitMediaTimeline builds a timeline with the new Uri.
            if (e.OldValue != null)
            {
                var videoElement = ((VideoElement)sender);
                // Close removes the old clock and clears _timeline, so the following Play takes
                // the InitMediaTimeline branch; the order matters.
                videoElement.CurrentState = MediaState.Close;
                videoElement.CurrentState = MediaState.Play;
            }
        }

        /// <summary>
        /// Gets or sets amount of time that media has been playing. This is a dependency property.
        /// </summary>
        public Duration Duration
        {
            get { return (Duration)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the volume. This is a dependency property.
        /// </summary>
        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether sound of media is muted. This is a dependency property.
        /// </summary>
        public bool IsMuted
        {
            get { return (bool)GetValue(IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        #endregion

        #region Private Properties

        private MediaElement MediaElement
        {
            get { return _mediaElement; }
            // Each assigned element gets the opened and ended handlers attached; a null assignment
            // just clears the field.
            set
            {
                _mediaElement = value;
                if (_mediaElement != null)
                {
                    _mediaElement.MediaOpened += MediaElement_MediaOpened;
                    _mediaElement.MediaEnded += MediaElement_MediaEnded;
                }
            }
        }


        #endregion

        #region Events

        public static readonly RoutedEvent VideoOpenedEvent =
            EventManager.RegisterRoutedEvent("VideoOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VideoElement));

        /// <summary>
        /// Ocurren when Source was loaded.
        /// </summary>
        public event RoutedEventHandler VideoOpened
        {
            add { AddHandler(VideoOpenedEvent, value); }
            remove { RemoveHandler(VideoOpenedEvent, value); }
        }

        /// <summary>
        /// Ocurren when Source was loaded.
        /// </summary>
        protected virtual void OnVideoOpenedEvent()
        {
            // Raised by MediaElement_MediaOpened before HasVideoOpened is set, so handlers still
            // see the earlier flag values.
            RaiseEvent(new RoutedEventArgs(VideoOpenedEvent));
        }

        public static readonly RoutedEvent VideoEndedEvent
    = EventManager.RegisterRoutedEvent("VideoEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VideoElement));

        /// <summary>
        /// Occurrs when the media for the Source was cmpleted playing.
        /// </summary>
        public event RoutedEventHandler VideoEnded
        {
            add { AddHandler(VideoEndedEvent, value); }
            remove { RemoveHandler(VideoEndedEvent, value); }
        }
        /// <summary>
        /// Occurrs when the media for the Source was completed playing.
        /// </summary>
        protected virtual void OnVideoEndedEvent()
        {
            // Raised before HasVideoEnded is set and before the state moves to Stop.
            RaiseEvent(new RoutedEventArgs(VideoEndedEvent));
        }
        #endregion

        #region Overrides

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes 
        /// (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms, this means the method 
        /// is called just before a UI element displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A template without the part, or with another type under that name, leaves
            // MediaElement null.
            MediaElement = GetTemplateChild(PartMediaElement) as MediaElement;
            // Bindings and behaviour settings need the element, so they run only after it has been
            // found.
            SetElementBindings();
            UpdateStates();
        }

        #endregion

        #region Private Methods

        private void SetElementBindings()
        {
            if (MediaElement != null)
            {
                // Source = this binds to this control's own Volume and IsMuted properties instead
                // of the DataContext.
                MediaElement.SetBinding(System.Windows.Controls.MediaElement.VolumeProperty, new Binding("Volume") { Source = this });
                MediaElement.SetBinding(System.Windows.Controls.MediaElement.IsMutedProperty, new Binding("IsMuted") { Source = this });
            }
        }

        private void VideoElement_Loaded(object sender, RoutedEventArgs e)
        {
            // Manual as the old state means a stored Play builds a fresh timeline and a stored
            // Pause or Stop does nothing.
            SetMediaElementState(MediaState.Manual, CurrentState);
        }

        private void VideoElement_Unloaded(object sender, RoutedEventArgs e)
        {
            // Close removes the clock and timeline. CurrentState is kept, so when the element is
            // loaded again a stored Play builds a new timeline.
            SetMediaElementState(CurrentState, MediaState.Close);
        }

        /// <summary>
        /// Drives the clock according to the move from oldState to newState; with no MediaElement
        /// every state change is ignored.
        /// </summary>
        private void SetMediaElementState(MediaState oldState, MediaState newState)
        {
            if (MediaElement != null)
            {
                switch (newState)
                {
                    case MediaState.Manual:
                        break;
                    case MediaState.Play:
                        // A first Play, or a Play after Close, builds the timeline, whose clock
                        // starts running as soon as it is created.
                        if (_timeline == null)
                        {
                            InitMediaTimeline();
                        }
                        else
                        {
                            // With a timeline already present, only a move from Pause resumes and
                            // a move from Stop seeks back to StartPosition; a Play from any other
                            // state changes nothing.
                            if (MediaElement.Clock != null && MediaElement.Clock.Controller != null)
                            {
                                if (oldState == MediaState.Pause)
                                {
                                    MediaElement.Clock.Controller.Resume();
                                    return;
                                }
                                if (oldState == MediaState.Stop)
                                {
                                    SetMediaElementCurrentPosition(StartPosition);
                                    return;
                                }
                            }
                        }
                        break;
                    case MediaState.Close:
                        // Without a live clock controller nothing is removed and _timeline is
                        // kept.
                        if (MediaElement.Clock != null && MediaElement.Clock.Controller != null)
                        {
                            MediaElement.Clock.Controller.Remove();
                            UnInitMediaTimeline();
                            // Cleared so bindings see that the media is no longer open until the
                            // next MediaOpened.
                            HasVideoOpened = false;
                        }
                        break;
                    case MediaState.Pause:
                        // Pauses only from Play and only when the media can pause; otherwise
                        // CurrentState still reads Pause but the clock keeps its state.
                        if (oldState == MediaState.Play && CanPause && MediaElement.Clock != null && MediaElement.Clock.Controller != null)
                        {
                            MediaElement.Clock.Controller.Pause();
                        }
                        break;
                    case MediaState.Stop:
                        // Stop from Manual, Close or Stop does not touch the clock.
                        if (oldState == MediaState.Play || oldState == MediaState.Pause)
                        {
                            if (MediaElement.Clock != null && MediaElement.Clock.Controller != null)
                            {
                                MediaElement.Clock.Controller.Stop();
                            }
                        }
                        break;
                    default:
                        // Reached only for values outside the MediaState members handled above.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void SetMediaElementCurrentPosition(double position)
        {
            // Skips the seek when the position came from the clock, so a tick is not turned back
            // into a seek.
            if (!_isCurrentPositionLocalyChanged)
            {
                var mediaElement = MediaElement;
                if (mediaElement?.Clock?.Controller != null)
                {
                    // Seeks from the timeline's begin, so the value is absolute media seconds, not
                    // an offset from StartPosition.
                    mediaElement.Clock.Controller.Seek(TimeSpan.FromSeconds(position), TimeSeekOrigin.BeginTime);
                }
            }
        }

        private void InitMediaTimeline()
        {
            // With no Source, Play builds nothing and _timeline stays null, so the next Play tries
            // again.
            if (MediaElement != null && Source != null)
            {
                _timeline = new MediaTimeline();
                _timeline.CurrentTimeInvalidated += Timeline_CurrentTimeInvalidated;
                _timeline.Completed += Timeline_Completed;
                _timeline.Source = Source;
                // Adding StartPosition makes the timeline end at StartPosition plus Duration, e.g.
                // 10 + 30 = 40 s; a Forever Duration stays Forever.
                _timeline.Duration = Duration.Add(new Duration(TimeSpan.FromSeconds(StartPosition)));

                // Passing true makes the clock's root controllable, which gives the
                // Clock.Controller that pause, resume, stop, seek and remove rely on.
                MediaElement.Clock = _timeline.CreateClock(true) as MediaClock;

                // The clock starts at zero, so it is moved to StartPosition right after being
                // assigned.
                SetMediaElementCurrentPosition(StartPosition);
            }
        }

        /// <summary>
        /// Expects a built timeline and a MediaElement; it is only called from the Close branch
        /// after both were checked.
        /// </summary>
        private void UnInitMediaTimeline()
        {
            _timeline.CurrentTimeInvalidated -= Timeline_CurrentTimeInvalidated;
            _timeline.Completed -= Timeline_Completed;
            // Detaching the clock before dropping the timeline stops the element from playing the
            // old media.
            MediaElement.Clock = null;
            _timeline = null;
        }

        private void UpdateStates()
        {
            if (MediaElement != null)
            {
                // Manual on load and Close on unload stop the inner element from acting on its own
                // load events; playback comes only from the clock set here.
                MediaElement.LoadedBehavior = MediaState.Manual;
                MediaElement.UnloadedBehavior = MediaState.Close;
                MediaElement.Stretch = Stretch.Uniform;
            }
        }

        private void Timeline_Completed(object sender, EventArgs e)
        {
            // Timeline completion is handled the same way as the media's own end event.
            MediaElement_MediaEnded(this, new RoutedEventArgs());
        }

        private void Timeline_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            // While stopped the reported position stays at StartPosition instead of the clock's
            // time.
            if (CurrentState == MediaState.Stop)
            {
                SetCurrentPosition(StartPosition);
            }
            else
            {
                // Rounds to a tenth of a second, e.g. 12.34 becomes 12.3.
                SetCurrentPosition(Math.Round(MediaElement.Position.TotalSeconds, 1));
            }
            // ElapsedTime is computed, so it is announced on every tick for bindings to refresh.
            OnPropertyChanged("ElapsedTime");
        }

        private void SetCurrentPosition(double position)
        {
            // The flag is set around the write because the change callback runs synchronously
            // within SetValue.
            _isCurrentPositionLocalyChanged = true;
            CurrentPosition = position;
            _isCurrentPositionLocalyChanged = false;
        }

        private void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Opening changes what HasAudio, HasVideo, CanPause and EndPosition return, and they
            // are plain properties, so each is announced by name here.
            OnVideoOpenedEvent();
            HasVideoOpened = true;
            HasVideoEnded = false;
            OnPropertyChanged("HasAudio");
            OnPropertyChanged("HasVideo");
            OnPropertyChanged("CanPause");
            OnPropertyChanged("EndPosition");
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            OnVideoEndedEvent();
            HasVideoEnded = true;
            // Moving from Play to Stop stops the clock, and the next Play seeks back to
            // StartPosition.
            CurrentState = MediaState.Stop;
        }

        #endregion

        #region Commands

        private static void PlayCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var videoElement = ((VideoElement) sender);

            // Play is enabled from Manual, Pause or Stop; it stays disabled while playing or after
            // Close.
            switch (videoElement.CurrentState)
            {
                case MediaState.Manual:
                case MediaState.Pause:
                case MediaState.Stop:
                    e.CanExecute = true;
                    break;
                default:
                    e.CanExecute = false;
                    break;
            }
        }

        private static void PlayCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var videoElement = ((VideoElement)sender);
            videoElement.CurrentState = MediaState.Play;
        }

        private static void PauseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var videoElement = ((VideoElement)sender);
            // Enabled only while playing, matching the Pause branch that acts only on a move from
            // Play.
            e.CanExecute = videoElement.CurrentState == MediaState.Play;
        }

        private static void PauseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var videoElement = ((VideoElement)sender);
            videoElement.CurrentState = MediaState.Pause;
        }

        private static void StopCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var videoElement = ((VideoElement)sender);
            videoElement.CurrentState = MediaState.Stop;
        }

        private static void StopCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var videoElement = ((VideoElement)sender);

            // Stop is enabled only while playing or paused, the same states the Stop branch acts
            // on.
            switch (videoElement.CurrentState)
            {
                case MediaState.Play:
                case MediaState.Pause:
                    e.CanExecute = true;
                    break;
                default:
                    e.CanExecute = false;
                    break;
            }
        }

        private static void TogglePlayPauseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var videoElement = ((VideoElement)sender);

            // Every state except Close enables the toggle.
            switch (videoElement.CurrentState)
            {
                case MediaState.Play:
                case MediaState.Pause:
                case MediaState.Stop:
                case MediaState.Manual:
                    e.CanExecute = true;
                    break;
                default:
                    e.CanExecute = false;
                    break;
            }
        }

        private static void TogglePlayPauseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var videoElement = ((VideoElement)sender);
            // Anything but Play toggles to Play, so from Stop or Manual the toggle starts
            // playback.
            if (videoElement.CurrentState == MediaState.Play)
            {
                videoElement.CurrentState = MediaState.Pause;
            }
            else
            {
                videoElement.CurrentState = MediaState.Play;
            }
        }

        private static void IncreaseVolumeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var videoElement = ((VideoElement)sender);
            // Steps by 0.1 and caps at 1, e.g. 0.95 becomes 1.
            videoElement.Volume = Math.Min(videoElement.Volume + 0.1, 1);
        }

        private static void DecreaseVolumeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var videoElement = ((VideoElement)sender);
            // Steps down by 0.1 and stops at 0, e.g. 0.05 becomes 0.
            videoElement.Volume = Math.Max(videoElement.Volume - 0.1, 0);
        }

        private static void MuteVolumeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var videoElement = ((VideoElement)sender);
            // Flips mute without touching Volume, so unmuting restores the earlier level.
            videoElement.IsMuted = !videoElement.IsMuted;
        }

        #endregion

        #region PropertyChanged

        /// <summary>
        /// Carries change notices for the plain properties (ElapsedTime, HasAudio, HasVideo,
        /// CanPause, EndPosition), which have no dependency-property notification.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Reading the event into a local before the null check keeps a handler removed in
            // between from causing a null call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


    }
}
