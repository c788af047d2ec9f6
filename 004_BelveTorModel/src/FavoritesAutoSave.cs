using System;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;

using BelveTor.Model;
using BelveTor.Common.Collections;
using System.Threading.Tasks;


namespace BelveTor.Model
{
    // Monitors change events of single layer lists, i.e. really wants a List<SensorFavoritesGroup>
    // re-serializes to file when any changes occur
    public class FavoritesAutoSave : IDisposable
    {
        /// <summary>
        /// Each group and sensor is subscribed once, and any change is written to Filename after a
        /// short delay.
        /// </summary>
        public string Filename { get; private set; }
        public BulkObservableCollection<SensorFavoriteGroup> FavoritesCollection { get; private set; }

        public event EventHandler FavoritesChanged;

        private SerializedFavoritesList _SerializedFavorites = null;
        private object _SerializedFavoritesLock = new object();

        public FavoritesAutoSave(BulkObservableCollection<SensorFavoriteGroup> favoritesCollection, string filename)
        {
            if (filename == null)
            {
                throw new ArgumentNullException("filename");
            }
            this.Filename = filename;
            if (favoritesCollection == null)
            {
                throw new ArgumentNullException("favoritesCollection");
            }
            this.FavoritesCollection = favoritesCollection;
            // Subscribe before the synthetic Add so later changes are not missed while existing
            // groups are hooked.
            this.FavoritesCollection.CollectionChangedBulk += FavoritesCollection_CollectionChanged;

            // force a re-entrant event to build connection objects
            FavoritesCollection_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, this.FavoritesCollection));
        }

        public void Dispose()
        {
            // Unsubscribe first, then unhook every group, then flush any pending snapshot at once
            // instead of waiting for the timer.
            this.FavoritesCollection.CollectionChangedBulk -= FavoritesCollection_CollectionChanged;
            // force reentrant event which cleans up connection objects
            FavoritesCollection_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, this.FavoritesCollection));

            // flush
            this.WriteFile();
        }
        #region FavoritesCollection Events
        // we are assmuming we will always collectively add items, since we only have
        // one concurrent connection, and we don't allow remote sensor deletion or the equivalent bulk version
        protected void FavoritesCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Object oldItem in e.OldItems)
                {
                    SensorFavoriteGroup group = oldItem as SensorFavoriteGroup;
                    if (group != null)
                    {
                        // Handlers come off before the synthetic Remove so a removed group stops
                        // scheduling saves.
                        group.PropertyChanged -= this.StartAutoSaveTimer;
                        group.Sensors.CollectionChanged -= Group_CollectionChanged;
                        Group_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, group.Sensors));
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (Object newItem in e.NewItems)
                {
                    SensorFavoriteGroup group = newItem as SensorFavoriteGroup;
                    if (group != null)
                    {
                        group.PropertyChanged += this.StartAutoSaveTimer; // handles Name member changes
                        group.Sensors.CollectionChanged += Group_CollectionChanged;
                        Group_CollectionChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, group.Sensors));
                    }
                }
            }
            this.StartAutoSaveTimer(null, null);
        }
        #endregion

        #region Group_CollectionChanged
        private void Group_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Raised for every sensor-list change, including the synthetic ones from hooking and
            // unhooking groups.
            var changedEvent = this.FavoritesChanged;
            if (changedEvent != null)
            {
                changedEvent(this, EventArgs.Empty);
            }

            // allow sensor property setting
            if (e.OldItems != null)
            {
                foreach (Object oldItem in e.OldItems)
                {
                    SensorDescriptor sensor = oldItem as SensorDescriptor;
                    if (sensor != null)
                    {
                        sensor.PropertyChanged -= this.StartAutoSaveTimer;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (Object newItem in e.NewItems)
                {
                    SensorDescriptor sensor = newItem as SensorDescriptor;
                    if (sensor != null)
                    {
                        sensor.PropertyChanged += this.StartAutoSaveTimer;
                    }
                }
            }
            this.StartAutoSaveTimer(null, null);
        }
        #endregion

        #region StartAutoSaveTimer
        // composite event handler
        private void StartAutoSaveTimer(object sender, PropertyChangedEventArgs e)
        {
            if (e != null)
            {
                // optionally filter out unrelated sender property changes
                if (!SerializedFavoritesList.PropertyNames.Contains(e.PropertyName))
                {
                    // not a property of SerializedSensor or any subclass so skip
                    return;
                }
            }
            lock (this._SerializedFavoritesLock)
            {
                // A non-null snapshot means a write is already pending. The snapshot is replaced
                // with the latest state and no second task starts, so bursts of changes within 200
                // ms merge into one write.
                var serializeTimerAlreadyRunning = (this._SerializedFavorites != null);
                this._SerializedFavorites = new SerializedFavoritesList(this.FavoritesCollection);
                if (!serializeTimerAlreadyRunning)
                {
                    // start collection timer+task
                    Task.Run(async () =>
                    {
                        // start timer
                        await Task.Delay(TimeSpan.FromMilliseconds(200));
                        // Writes whatever snapshot is current at expiry, not the one taken when
                        // the timer started.
                        this.WriteFile();
                    });
                    // the task's result is ignored since there is nothing else to do
                }
            }
        }
        #endregion

        #region WriteFile
        private void WriteFile()
        {
            // Holding the lock keeps the snapshot from being replaced mid-write; changes made
            // during the write wait and then start a new timer.
            lock (this._SerializedFavoritesLock)
            {
                try
                {
                    if (this._SerializedFavorites != null)
                    {
                        this._SerializedFavorites.WriteFile(Filename);
                    }
                }
                catch (ArgumentException)
                {
                    // bad path
                }
                catch (System.IO.IOException)
                {
                    // bad path
                }
                catch (UnauthorizedAccessException)
                {
                    // no write access
                }
                finally
                {
                    // always clear to avoid piling up entries in case the file write stalls
                    // due to an exception or the file lock somehow goes bad
                    this._SerializedFavorites = null;
                }
            } // end lock
        }
        #endregion
    }
}
