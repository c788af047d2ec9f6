/*
 * Feeds emulator images to the sensor. It keeps a list of image files from a watched folder,
 * namely 8-bit BMPs matching the configured width and height plus every ILG file. It pushes one
 * image at a time through the VE sensor session service. Two file system watchers rebuild the list
 * when the disk changes. The trigger mode decides what advances the list: Internal uses a one-shot
 * timer re-armed after each upload, FreeRun steps on sensor and maintenance events, and External
 * has no automatic upload. Trigger steps manually in any mode, and EmulationEnabled gates every
 * automatic upload.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO;
using System.Linq;
using System.Timers;
using System.Threading.Tasks;

namespace BelveTor.Services
{
    public class ImageLoader : IDisposable
    {
        /// <summary>
        /// Sources of the events that step FreeRun mode. Both must be non-null, and their handlers
        /// are detached in Dispose.
        /// </summary>
        private readonly ISensorController _iSensorController = null;
        private readonly MaintenanceService _maintenanceService = null;

        #region ImageLoader - Const
        /// <summary>
        /// Only Internal and FreeRun produce automatic uploads. External relies entirely on Trigger
        /// calls.
        /// </summary>
        public enum TriggerModeType
        {
            External = 0,
            Internal = 1,
            FreeRun = 2
        }
        #endregion

        #region ImageLoader - Instance variables
        /// <summary>
        /// One-shot (AutoReset false), so each tick must re-enable it explicitly. Disabling it is
        /// how every state change pauses internal triggering.
        /// </summary>
        private readonly System.Timers.Timer _internalTriggerModeTimer = new System.Timers.Timer();
        /// <summary>
        /// One watcher per extension, because a FileSystemWatcher takes a single filter. Both
        /// report into the same handler, which rescans the whole folder.
        /// </summary>
        private readonly System.IO.FileSystemWatcher _fileSystemBmpWatcher = new System.IO.FileSystemWatcher();
        private readonly System.IO.FileSystemWatcher _fileSystemILGWatcher = new System.IO.FileSystemWatcher();
        /// <summary>
        /// Ordered list of full image paths. _currentImageIndex points into it and wraps modulo its
        /// count.
        /// </summary>
        private readonly List<String> _imageDictionary = new List<string>();
        /// <summary>
        /// Guards the rebuild in the watcher handler against the index step and element read in
        /// UploadNextImage.
        /// </summary>
        private readonly object _imageListLock = new object();
        private String _WatchedImageFolder = "";
        /// <summary>
        /// Starts at -1 so the first upload with increment 1 selects index 0.
        /// </summary>
        private int _currentImageIndex = -1;
        /// <summary>
        /// Zero until SetImageConstraints runs, so no BMP can pass the size filter before then,
        /// though ILG files can.
        /// </summary>
        private int _maxImageWidth;
        private int _maxImageHeight;
        private TriggerModeType _triggerMode;
        private Boolean _EmulationEnabled;
        #endregion

        #region ImageLoader - CTOR
        public ImageLoader(ISensorController iSensorController, MaintenanceService maintenanceService)
        {
            // Monitor and push images onto the emulator (if present and running) as a background process
            if (iSensorController == null)
            {
                throw new ArgumentNullException("iSensorController");
            }
            _iSensorController = iSensorController;

            if (maintenanceService == null)
            {
                throw new ArgumentNullException("maintenanceService");
            }
            _maintenanceService = maintenanceService;

            // Monitor BMP files
            _fileSystemBmpWatcher.Path = "";
            _fileSystemBmpWatcher.Filter = "*.bmp";
            // The broad notify filter makes writes, size changes and renames all trigger a rescan.
            // A single file copy may raise several events, and each one causes a full rescan.
            _fileSystemBmpWatcher.NotifyFilter = System.IO.NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | System.IO.NotifyFilters.LastWrite | System.IO.NotifyFilters.LastAccess | System.IO.NotifyFilters.CreationTime;
            _fileSystemBmpWatcher.Created += fileSystemWatcher_EventHandler;
            _fileSystemBmpWatcher.Changed += fileSystemWatcher_EventHandler;
            _fileSystemBmpWatcher.Deleted += fileSystemWatcher_EventHandler;
            _fileSystemBmpWatcher.Renamed += fileSystemWatcher_EventHandler;
            // Watchers stay off while the path is empty. They are only switched on once an
            // existing folder has been set.
            _fileSystemBmpWatcher.EnableRaisingEvents = false;

            // Monitor ILG files
            _fileSystemILGWatcher.Path = "";
            _fileSystemILGWatcher.Filter = "*.ilg";
            _fileSystemILGWatcher.NotifyFilter = System.IO.NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | System.IO.NotifyFilters.LastWrite | System.IO.NotifyFilters.LastAccess | System.IO.NotifyFilters.CreationTime;
            _fileSystemILGWatcher.Created += fileSystemWatcher_EventHandler;
            _fileSystemILGWatcher.Changed += fileSystemWatcher_EventHandler;
            _fileSystemILGWatcher.Deleted += fileSystemWatcher_EventHandler;
            _fileSystemILGWatcher.Renamed += fileSystemWatcher_EventHandler;
            _fileSystemILGWatcher.EnableRaisingEvents = false;

            _internalTriggerModeTimer.Enabled = false;
            _internalTriggerModeTimer.AutoReset = false;
            // Default internal trigger period of 1000 ms, which TriggerRateMsec can change.
            _internalTriggerModeTimer.Interval = 1000;
            _internalTriggerModeTimer.Elapsed += internalTriggerModeTimer_Elapsed;

            // Each of these four events only calls StepToNextImage, so they advance images in
            // FreeRun mode and are ignored in the other modes.
            _iSensorController.CapturedInspectionReceived += iSensorController_CapturedInspectionReceived;
            _maintenanceService.ImageSnapSentCompleted += maintenanceService_ImageSnapSentCompleted;
            _iSensorController.NewInspectionDefinitionReceived += _iSensorController_NewInspectionDefinitionReceived;
            _iSensorController.NewInspectionInputsReceived += _iSensorController_NewInspectionInputsReceived; ;
        }
        #endregion

        #region ImageLoader - SetImageConstraints (call by tooldefaultmanager.cs)
        /// <summary>
        /// Only width and height take part in filtering. An unchanged size returns early with no
        /// rescan. Otherwise the timer and both watchers are paused, the folder is rescanned with
        /// the new size filter, emulation restarts if images remain, and the watchers resume.
        /// </summary>
        public void SetImageConstraints(int maxImageWidth, int maxImageHeight, int bitsPerPixel, bool supportsColor)
        {
            if (maxImageWidth < 1)
            {
                throw new ArgumentOutOfRangeException("maxImageWidth");
            }
            if (maxImageHeight < 1)
            {
                throw new ArgumentOutOfRangeException("maxImageHeight");
            }

            if ((maxImageWidth == _maxImageWidth) && (maxImageHeight == _maxImageHeight))
            {
                return;
            }

            // Stop monitoring folders and permit timer to finish if set
            _maxImageWidth = maxImageWidth;
            _maxImageHeight = maxImageHeight;
            _internalTriggerModeTimer.Enabled = false;
            _fileSystemBmpWatcher.EnableRaisingEvents = false;
            _fileSystemILGWatcher.EnableRaisingEvents = false;

            // An empty folder path means no image source: the list is cleared and the watchers
            // stay off.
            if (_WatchedImageFolder.Length <= 0)
            {
                _imageDictionary.Clear();
                return;
            }

            // A folder that does not exist keeps the previous list and leaves the watchers and
            // timer off.
            if (Directory.Exists(_WatchedImageFolder))
            {
                FillImageDictionary();
                _fileSystemBmpWatcher.Path = _WatchedImageFolder;
                _fileSystemILGWatcher.Path = _WatchedImageFolder;
                // The rescan stopped the timer above, so emulation is restarted here for the
                // current mode whenever images are listed.
                if (_EmulationEnabled && _imageDictionary.Count > 0)
                {
                    InitiateEmulation();
                }

                // Allow notifications to flow again for BMP and ILG
                _fileSystemBmpWatcher.EnableRaisingEvents = true;
                _fileSystemILGWatcher.EnableRaisingEvents = true;
            }
        }
        #endregion

        #region ImageLoader - FillImageDictionary
        /// <summary>
        /// Rebuilds the list from scratch: BMPs first, in the order Directory.GetFiles returns
        /// them, then ILGs. If either directory listing throws, the list stays empty.
        /// </summary>
        private void FillImageDictionary()
        {
            String[] fileListBmp = null;
            String[] fileListIlg = null;

            _imageDictionary.Clear();
            try
            {
                fileListBmp = Directory.GetFiles(_WatchedImageFolder, "*.bmp", System.IO.SearchOption.TopDirectoryOnly);
                fileListIlg = Directory.GetFiles(_WatchedImageFolder, "*.ilg", System.IO.SearchOption.TopDirectoryOnly);
            }
            catch (Exception)
            {    }
            if (fileListBmp == null || fileListIlg == null)
            {
                return;
            }

            foreach (String file in fileListBmp)
            {
                // The suffix is checked again case-insensitively. A wildcard with a three-letter
                // extension can also match longer extensions such as .bmpx.
                if (file.ToUpper().EndsWith(".BMP"))
                {
                    try
                    {
                        // Each BMP is decoded only to read its size and pixel format. A file that
                        // is locked, still being written or not a valid bitmap throws and is
                        // skipped until the next rescan.
                        using (FileStream ioStream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                        {
                            BitmapImage newBitmap = new BitmapImage();
                            newBitmap.BeginInit();
                            newBitmap.StreamSource = ioStream;
                            newBitmap.CacheOption = BitmapCacheOption.None;
                            newBitmap.EndInit();

                            // Only exact-size images with 8 bits per pixel are kept. With
                            // constraints 640x480, a 640x480 8-bit BMP is listed, while a 640x480
                            // 24-bit BMP or a 320x240 8-bit BMP is not.
                            if (newBitmap.PixelWidth == _maxImageWidth && newBitmap.PixelHeight == _maxImageHeight)
                            {
                                if ((newBitmap.Format.BitsPerPixel == 8) && (!_imageDictionary.Contains(file)))
                                {
                                    _imageDictionary.Add(file);
                                }
                            }                            
                        }   // End of Using
                    }
                    catch (Exception)
                    { }
                }   // End of If
            }   // End of For

            // ILG files are listed without any size or format check.
            foreach (String file in fileListIlg)
            {
                if (file.ToUpper().EndsWith(".ILG") && (!_imageDictionary.Contains(file)))
                {
                    _imageDictionary.Add(file);
                }
            }   // End of For

        }   // End of Method
        #endregion

        #region FileSystemWatcher_EventHandler
        /// <summary>
        /// Runs on a watcher thread. It pauses the timer and rebuilds the list under the list lock,
        /// so UploadNextImage cannot index a half-built list. Emulation is restarted only if the
        /// folder went from empty to non-empty. The timer is re-armed only if it was running before
        /// the event.
        /// </summary>
        private void fileSystemWatcher_EventHandler(object sender, FileSystemEventArgs e)
        {
            // Captured before the rebuild to detect the empty-to-non-empty transition.
            int WasImageCount = _imageDictionary.Count;
            bool bWasRunning = _internalTriggerModeTimer.Enabled;

            _internalTriggerModeTimer.Enabled = false;
            lock (_imageListLock)
            {
                FillImageDictionary();
            }

            if (_EmulationEnabled)
            {
                // Auto trigger image on detected disk write if we previous had no images
                if (WasImageCount <= 0 && _imageDictionary.Count > 0)
                {
                    InitiateEmulation();
                }

                // Being in here means we were asked to stop, thus we only return to running if we were running
                if (bWasRunning)
                {
                    _internalTriggerModeTimer.Enabled = true;
                }
            }
        }
        #endregion

        #region ImageLoader - StepToNextImage
        /// <summary>
        /// Shared by the four sensor and maintenance event handlers. It acts only in FreeRun mode
        /// with emulation on and images listed, so each such event pushes the next image.
        /// </summary>
        private void StepToNextImage()
        {
            // Must be explicitly set if (internal) 
            if (_EmulationEnabled && _imageDictionary.Count > 0 && _triggerMode == TriggerModeType.FreeRun)
            {
                UploadNextImage(1);
            }
        }
        #endregion

        #region ImageLoader - Event handlers to trigger new image

        private void maintenanceService_ImageSnapSentCompleted(object sender, EventArgs e)
        {
            StepToNextImage();
        }

        private void iSensorController_CapturedInspectionReceived(object sender, EventArgs e)
        {
            StepToNextImage();
        }

        private void _iSensorController_NewInspectionDefinitionReceived(object sender, ChangeSetNotifierEventArgs e)
        {
            StepToNextImage();
        }

        private void _iSensorController_NewInspectionInputsReceived(object sender, ChangeSetNotifierEventArgs e)
        {
            StepToNextImage();
        }

        #endregion

        #region ImageLoader - internalTriggerModeTimer_Elapsed
        /// <summary>
        /// Runs on a timer thread. The one-shot timer is cleared first and re-armed only while the
        /// mode is Internal, emulation is on and images exist. It is re-armed before the upload,
        /// which is only queued, so the next interval starts counting now.
        /// </summary>
        private void internalTriggerModeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _internalTriggerModeTimer.Enabled = false;
            if (_triggerMode != TriggerModeType.Internal)
            {
                return;
            }

            if (_EmulationEnabled && _imageDictionary.Count > 0)
            {
                _internalTriggerModeTimer.Enabled = true;
                UploadNextImage(1);
            }
        }
        #endregion

        #region ImageLoader - InitiateEmulation
        /// <summary>
        /// Starts automatic uploads for the current mode. FreeRun pushes one image at once, and
        /// later steps come from sensor events. Internal arms the timer, so its first upload comes
        /// one interval later. External does nothing.
        /// </summary>
        private void InitiateEmulation()
        {
            if (!_EmulationEnabled)
            {
                return;
            }
            if (_imageDictionary.Count <= 0)
            {
                return;
            }

            // FreeRun always triggers at full rate - thus no advantage with delaying startup
            if (_triggerMode == TriggerModeType.FreeRun)
            {
                UploadNextImage(1);
                return;
            }

            if (_triggerMode == TriggerModeType.Internal)
            {
                _internalTriggerModeTimer.Enabled = true;
            }
        }
        #endregion

        #region ImageLoader - UploadNextImage
        /// <summary>
        /// Advances the index and queues a push of a single image. An empty list or a busy image
        /// transfer returns before the index moves, so the next step selects the same image. The
        /// push runs on a thread-pool task outside the lock, so the timer, watcher and UI callers
        /// do not wait for the transfer.
        /// </summary>
        private void UploadNextImage(int indexIncrement = 1)
        {
            String[] imagePathList;
            lock (_imageListLock)
            {
                if (_imageDictionary.Count == 0)
                {
                    return;
                }

                // Skip this image while the previous one is still being transferred
                if (ApplicationService.Instance.VESensorSessionService.ImageIOBusy)
                {
                    return;
                }

                // C# % keeps the dividend's sign. Stepping back from 0 with 3 images gives (0 - 1)
                // % 3 = -1, which is corrected to 2. Stepping forward from the initial -1 gives 0.
                // If a rescan shrank the list, the modulo brings an old index back into range,
                // e.g. 5 + 1 with 3 images gives 0.
                _currentImageIndex = (_currentImageIndex + indexIncrement) % _imageDictionary.Count;
                if (_currentImageIndex < 0)
                {
                    _currentImageIndex += _imageDictionary.Count;
                }

                // The path is copied into an array while the lock is held, so the background task
                // never reads the list after a later rescan.
                imagePathList = new String[] { _imageDictionary[_currentImageIndex] };
            }

            Task.Run(() => ApplicationService.Instance.VESensorSessionService.PushImagesToSensor(imagePathList, false));
        }
        #endregion

        #region ImageLoader - Trigger - Manual trigger of image
        /// <summary>
        /// Manual step that works in every trigger mode, even with emulation off. Passing previous
        /// steps back one image, wrapping from the first to the last.
        /// </summary>
        public void Trigger(Boolean previous = false)
        {
            UploadNextImage((previous) ? -1 : 1);
        }
        #endregion

        #region ImageLoader - Public accessors

        #region ImageLoader - TriggerMode
        /// <summary>
        /// Changing mode always stops the timer before InitiateEmulation sets up the new mode, so
        /// leaving Internal ends timed uploads. Switching to FreeRun with emulation on and images
        /// listed pushes an image at once.
        /// </summary>
        public TriggerModeType TriggerMode
        {
            get { return _triggerMode; }
            set
            {
                // Get in quick as nobody can tell how rapidly the user can press it
                if (_triggerMode == value)
                {
                    return;
                }

                // Turn off current running timer
                _internalTriggerModeTimer.Enabled = false;

                // Set new trigger mode
                _triggerMode = value;

                // This will enable a trigger if necessary and if images present
                if (_EmulationEnabled)
                {
                    InitiateEmulation();
                }
            }
        }
        #endregion

        #region ImageLoader - TriggerRateMsec
        /// <summary>
        /// Interval in milliseconds for Internal mode. Negative values throw, and 0 is ignored,
        /// leaving the previous interval in place.
        /// </summary>
        public Double TriggerRateMsec
        {

            get { return _internalTriggerModeTimer.Interval; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                if (value == 0 || value == _internalTriggerModeTimer.Interval)
                {
                    return;
                }
                _internalTriggerModeTimer.Interval = value;
            }
        }
        #endregion

        #region ImageLoader - EmulationEnabled
        /// <summary>
        /// Turning emulation off stops the timer, after which StepToNextImage and the timer handler
        /// do nothing. Turning it on restarts the current mode if images are listed.
        /// </summary>
        public Boolean EmulationEnabled
        {
            get { return _EmulationEnabled; }
            set
            {
                if (_EmulationEnabled == value)
                {
                    return;
                }

                // Always kill timer if running - gets around new image threads
                _internalTriggerModeTimer.Enabled = false;
                _EmulationEnabled = value;

                // This will enable a trigger if necessary and if images present
                if (_EmulationEnabled && _imageDictionary.Count > 0)
                {
                    InitiateEmulation();
                }
            }
        }
        #endregion

        #region ImageLoader - WatchedImageFolder
        /// <summary>
        /// Runs the same pause, rescan and resume sequence as SetImageConstraints whenever the path
        /// changes. A null path throws, an empty one clears the list, and a missing folder keeps
        /// the previous list.
        /// </summary>
        public String WatchedImageFolder
        {
            get { return _WatchedImageFolder; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // Path initializes to a class initialization, thus the watchers are off
                if (value == _WatchedImageFolder)
                {
                    return;
                }
                _WatchedImageFolder = value;

                // Stop monitoring folders and permit timer to finish if set
                _internalTriggerModeTimer.Enabled = false;
                _fileSystemBmpWatcher.EnableRaisingEvents = false;

                if (_WatchedImageFolder.Length <= 0)
                {
                    _imageDictionary.Clear();
                    return;
                }

                if (Directory.Exists(_WatchedImageFolder))
                {
                    FillImageDictionary();
                    _fileSystemBmpWatcher.Path = _WatchedImageFolder;
                    _fileSystemILGWatcher.Path = _WatchedImageFolder;
                    if (_EmulationEnabled && _imageDictionary.Count > 0)
                    {
                        InitiateEmulation();
                    }

                    // Allow notifications to flow again for BMP and ILG
                    _fileSystemBmpWatcher.EnableRaisingEvents = true;
                    _fileSystemILGWatcher.EnableRaisingEvents = true;
                }
            }
        }
        #endregion

        #endregion

        #region ImageLoader - Dispose
        public void Dispose()
        {
            // Standard Dispose pattern - this often allows the call to be overridden by derived classes
            // in particular those that are considered resource constrained - video, capture
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches every handler this object subscribed, so the controller, maintenance service,
        /// timer and watchers no longer call into it after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Do not leak events as memory reference will not see it go away
            if (disposing)
            {
                if (_iSensorController != null)
                {
                    _iSensorController.CapturedInspectionReceived -= iSensorController_CapturedInspectionReceived;
                    _iSensorController.NewInspectionDefinitionReceived -= _iSensorController_NewInspectionDefinitionReceived;
                    _iSensorController.NewInspectionInputsReceived -= _iSensorController_NewInspectionInputsReceived;
                }

                if (_internalTriggerModeTimer != null)
                {
                    _internalTriggerModeTimer.Elapsed -= internalTriggerModeTimer_Elapsed;
                }

                if (_fileSystemBmpWatcher != null)
                {
                    // Removing a newly constructed delegate works because delegates for the same
                    // method and target compare equal.
                    _fileSystemBmpWatcher.Created -= new FileSystemEventHandler(fileSystemWatcher_EventHandler);
                    _fileSystemBmpWatcher.Changed -= new FileSystemEventHandler(fileSystemWatcher_EventHandler);
                    _fileSystemBmpWatcher.Deleted -= new FileSystemEventHandler(fileSystemWatcher_EventHandler);
                    _fileSystemBmpWatcher.Renamed -= new RenamedEventHandler(fileSystemWatcher_EventHandler);
                
                    _fileSystemILGWatcher.Created -= new FileSystemEventHandler(fileSystemWatcher_EventHandler);
                    _fileSystemILGWatcher.Changed -= new FileSystemEventHandler(fileSystemWatcher_EventHandler);
                    _fileSystemILGWatcher.Deleted -= new FileSystemEventHandler(fileSystemWatcher_EventHandler);
                    _fileSystemILGWatcher.Renamed -= new RenamedEventHandler(fileSystemWatcher_EventHandler);
                }

                if (_maintenanceService != null)
                {
                    _maintenanceService.ImageSnapSentCompleted -= maintenanceService_ImageSnapSentCompleted;
                }
            }
        }
        #endregion

    }   // End of Class


}   // End of Namespace
