using System;
using System.ComponentModel;
using System.Windows;
using BelveTor.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;

namespace BelveTor.Model
{
    /// <summary>
    /// Top level object that defines an individual sensor.
    /// </summary>
    public class Sensor : INotifyPropertyChanged
    {
        private bool _IsAutoExposing = false;
        /// <summary>
        /// Set while auto-exposure holds a temporary lock; cleared only after both the inspection
        /// and data values have been released.
        /// </summary>
        private bool _IsTempLockActive;	// if true, we did a temporary lock on _Inspection & _DataValueSet

        // The immutable members (What makes up a sensor)
        private readonly BaseSensorDescriptor _Descriptor;
        private readonly DeviceDictionary _Dictionary;
        private readonly LayoutDictionary _LayoutDictionary;
        private readonly DataValueSet _DataValueSet;
        private readonly Inspection _Inspection;
        private readonly Rect _BoundingRectangle;

        #region Public Events and Handlers

        /// <summary>
        /// Occurs when [updated].
        /// </summary>
        public event EventHandler<SensorUpdatedEventArgs> Updated;
        /// <summary>
        /// The delegate is copied to a local first so a listener unsubscribing on another thread
        /// between the null check and the call cannot cause a null invocation.
        /// </summary>
        private void FireEvent_Updated()
        {
            EventHandler<SensorUpdatedEventArgs> handler = Updated;
            if (handler != null)
            {
                handler(this, new SensorUpdatedEventArgs(this));
            }
        }

        #endregion Public Events and Handlers

        #region Property Changed Event

        // Raised when the value of PropertyChanged event is changed.
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="propertyID">The property identified.</param>
        private void NotifyPropertyChanged(string propertyID)
        {
            // Determine if the event has subscribes
            if (PropertyChanged != null)
            {
                // Wade through the invacation list and attempt to call each delegate
                PropertyChanged(this, new PropertyChangedEventArgs(propertyID));
            }
        }

        #endregion Property Changed Event

        #region Public Methods

        /// <summary>
        /// Instantiates full Sensor
        /// </summary>
        /// <param name="baseSensorDescriptor">The base sensor descriptor.</param>
        /// <param name="deviceDictionary">The device dictionary.</param>
        /// <param name="layoutDictionary">The layout dictionary.</param>
        /// <param name="fovMaximumWidth">Width of the FOV maximum.</param>
        /// <param name="fovMaximumHeight">Height of the FOV maximum.</param>
        /// <param name="isInspectionInputLocked">if set to <c>true</c> [is inspection input locked].</param>
        public Sensor(BaseSensorDescriptor baseSensorDescriptor, DeviceDictionary deviceDictionary, LayoutDictionary layoutDictionary, ushort fovMaximumWidth, ushort fovMaximumHeight, bool isInspectionInputLocked, FeatureFlags featureFlags)
        {
            if (baseSensorDescriptor == null)
            {
                throw new ArgumentNullException("baseSensorDescriptor");
            }
            if (deviceDictionary == null)
            {
                throw new ArgumentNullException("deviceDictionary");
            }
            if (layoutDictionary == null)
            {
                throw new ArgumentNullException("layoutDictionary");
            }

            this._Descriptor = baseSensorDescriptor; // The instance of the sensor descriptor
            this._Dictionary = deviceDictionary; // The dictionary
            this._LayoutDictionary = layoutDictionary; // The layout dictionary
            // The inspection and data value set share the same input-lock flag so both start in
            // the same locked state.
            this._Inspection = new Inspection(baseSensorDescriptor.IsEmulator, isInspectionInputLocked); // The inspection object.  Currently there is only 1 object but can change to a set later
            // The data value set receives this sensor before construction finishes, so it must not
            // read fields assigned after this line, such as the bounding rectangle.
            this._DataValueSet = new DataValueSet(isInspectionInputLocked, deviceDictionary, this, featureFlags); // Instantiate a set of data values

            // The rectangle starts at the origin, so its width and height equal the maximum field
            // of view, for example 752 by 480 pixels.
            this._BoundingRectangle = new Rect(0, 0, fovMaximumWidth, fovMaximumHeight);
        }

        /// <summary>
        /// This constructor sets only the descriptor; dictionaries, inspection and data values stay
        /// null and the bounding rectangle is empty, so FOV properties return 0 and GetDataValue
        /// throws.
        /// </summary>
        public Sensor(BaseSensorDescriptor baseSensorDescriptor)
        {
            if (baseSensorDescriptor == null)
            {
                throw new ArgumentNullException("baseSensorDescriptor");
            }
            this._Descriptor = baseSensorDescriptor;
        }

        /// <summary>
        /// Gets the data value.
        /// </summary>
        /// <param name="numericID">The numeric ID.</param>
        /// <returns></returns>
        public DataValue GetDataValue(int numericID)
        {
            // Requires the full constructor; on a descriptor-only sensor _DataValueSet is null and
            // this throws NullReferenceException.
            return _DataValueSet.ValueSet.Item(numericID);
        }

        /// <summary>
        /// Gets the data value.
        /// </summary>
        /// <param name="textID">The text ID.</param>
        /// <returns></returns>
        public DataValue GetDataValue(string textID)
        {
            return _DataValueSet.ValueSet.Item(textID);
        }

        #endregion Public Methods

        #region Public Accesors

        /// <summary>
        /// Gets a value indicating whether this instance is auto exposing.
        /// 
        /// Note that IsAutoExposing is a temp variable to avoid setting / getting many of the properties, this IsAutoExposing
        /// variable seems to have minimal contribution to the App, but kept here for compatibility.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is auto exposing; otherwise, <c>false</c>.
        /// </value>
        public bool IsAutoExposing
        {
            get
            {
                return this._IsAutoExposing;
            }
        }

        /// <summary>
        /// Gets the descriptor.
        /// </summary>
        /// <value>
        /// The descriptor.
        /// </value>
        public BaseSensorDescriptor Descriptor
        {
            get
            {
                return this._Descriptor;
            }
        }

        /// <summary>
        /// Gets the dictionary.
        /// </summary>
        /// <value>
        /// The dictionary.
        /// </value>
        public DeviceDictionary Dictionary
        {
            get
            {
                return this._Dictionary;
            }
        }

        /// <summary>
        /// Gets the layout dictionary.
        /// </summary>
        /// <value>
        /// The layout dictionary.
        /// </value>
        public LayoutDictionary LayoutDictionary
        {
            get
            {
                return this._LayoutDictionary;
            }
        }

        /// <summary>
        /// Gets the data value set.
        /// </summary>
        /// <value>
        /// The data value set.
        /// </value>
        public DataValueSet DataValueSet
        {
            get
            {
                return this._DataValueSet;
            }
        }

        /// <summary>
        /// Gets the inspection.
        /// </summary>
        /// <value>
        /// The inspection.
        /// </value>
        public Inspection Inspection
        {
            get
            {
                return this._Inspection;
            }
        }

        /// <summary>
        /// FOVs the maximum width.
        /// </summary>
        public ushort FOVMaximumWidth
        {
            get
            {
                // Width was built from a ushort, so the conversion back cannot overflow; on an
                // empty rectangle Width is 0.
                return Convert.ToUInt16(this._BoundingRectangle.Width);
            }
        }

        /// <summary>
        /// Gets the height of the FOV maximum.
        /// </summary>
        /// <value>
        /// The height of the FOV maximum.
        /// </value>
        public ushort FOVMaximumHeight
        {
            get
            {
                return Convert.ToUInt16(this._BoundingRectangle.Height);
            }
        }

        /// <summary>
        /// Gets a bounding rectangle (in pixels) for this sensor instance
        /// </summary>
        public Rect BoundingRectangle
        {
            get
            {
                return _BoundingRectangle;
            }
        }

        #endregion Public Accesors

        #region Temporary Inspection and Data Value Handling

        /// <summary>
        /// Order matters: the flag and property notification come first so the user interface
        /// switches to auto-exposure control before the inspection and data values are unlocked.
        /// </summary>
        public void TempLock()
        {
            _IsTempLockActive = true;

            // unlock auto-expose, used by the user-interface to detect auto expose control
            _IsAutoExposing = true;
            this.NotifyPropertyChanged("IsAutoExposing");
            // Null checks cover sensors built from a descriptor alone, which have no inspection or
            // data value set.
            if (Inspection != null)
            {
                Inspection.TempLock();
            }
            if (DataValueSet != null)
            {
                DataValueSet.TempLock();
            }
        }

        /// <summary>
        /// Reverses TempLock; safe to call when no lock is active, since each step only clears
        /// state and the notification fires only on a real change.
        /// </summary>
        public void RemoveTempLock()
        {
            // re-lock auto expose
            if (_IsAutoExposing)
            {
                _IsAutoExposing = false;
                this.NotifyPropertyChanged("IsAutoExposing");
            }

            if (Inspection != null)
            {
                Inspection.RemoveTempLock();
            }
            if (DataValueSet != null)
            {
                DataValueSet.RemoveTempLock();
            }
            // Cleared last so the flag stays true until every temporarily locked part has been
            // restored.
            _IsTempLockActive = false;
        }

        #endregion Temporary Inspection and Data Value Handling

        #region Finalizer

        /// <summary>
        /// Finalizes an instance of the <see cref="Sensor"/> class.
        /// </summary>
        ~Sensor()
        {
            // Records finalization so tests can confirm that sensors are released.
            DisposedObjectsTest.Add("~Sensor");
        }

        #endregion Finalizer
    }
}
