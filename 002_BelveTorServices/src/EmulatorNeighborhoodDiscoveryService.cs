/*
 * Builds a list of emulator descriptors, one per emulatable sensor family. Each family's emulator
 * executable is located relative to the running program's folder, and its product version is read.
 * DiscoverEmulators walks the families with the VE series first. AddEmulatorDescriptor drops any
 * descriptor that DoesMatch one already held, so repeated discovery calls do not duplicate
 * entries. The resulting observable collection is exposed for binding and is only appended to
 * here.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using BelveTor.Model;
using BelveTor.Networking;

namespace BelveTor.Services
{
    public class EmulatorNeighborhoodDiscoveryService
    {
        private readonly ObservableCollection<EmulatorDescriptor> _EmulatorDescriptors = new ObservableCollection<EmulatorDescriptor>();

        public EmulatorNeighborhoodDiscoveryService()
        {
        }

        /// <summary>
        /// Linear duplicate check: the first held entry that DoesMatch the new one causes the new
        /// descriptor to be discarded, and the earlier entry is kept.
        /// </summary>
        private void AddEmulatorDescriptor(EmulatorDescriptor newDescriptor)
        {
            foreach (EmulatorDescriptor existDescriptor in _EmulatorDescriptors)
            {
                if (newDescriptor.DoesMatch(existDescriptor))
                {
                    return;
                }
            }
            _EmulatorDescriptors.Add(newDescriptor);
        }

        public void DiscoverEmulators(ObservableCollection<SensorFamily> sensorFamilies)
        {
            EmulatorDescriptor newDescriptor = null;
            FileInfo ExecutableInfo = null;
            String EmulatorPath = "";
            String FileVersion = "0.0.0.0";
            Boolean IsFileVersionAvailable = false;

            if (sensorFamilies == null)
            {
                throw new ArgumentNullException("sensorFamilies");
            };

            // Use the assembly executable path as our base (emulators placed as a sibling folder);
            // a process started by another host (a test runner) has no entry assembly: then this
            // library's own folder, which is the program's folder.
            var AssemblyDirectory = new FileInfo((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location).Directory;

            // Always make sure VE emulators are installed first
            var SensorSeries = (from ss in sensorFamilies.ToList() orderby ss.SeriesID == ProductFamily.BANNER_SENSOR_SERIES_VE descending select ss);

            // The orderby key is a Boolean sorted descending, so families whose SeriesID is the VE
            // series come first (true before false). The sort is stable, so other families keep
            // their relative order. ToList snapshots the collection before sorting.
            foreach (SensorFamily currentSensorSeries in SensorSeries)
            {
                FileVersion = "0.0.0.0";
                IsFileVersionAvailable = false;

                try
                {
                    // The relative path is combined with the program folder and normalized, then
                    // the file name is appended and the whole path normalized again, so '..'
                    // segments resolve. Example: folder C:\App, relative path ..\Emu and file
                    // x.exe give C:\Emu\x.exe.
                    EmulatorPath = Path.GetFullPath(  
                        Path.Combine( Path.GetFullPath(Path.Combine(AssemblyDirectory.FullName, currentSensorSeries.EmulatorRelativePath)), 
                                      currentSensorSeries.EmulatorFileName) );

                    ExecutableInfo = new FileInfo(EmulatorPath);
                }
                catch (Exception)
                {
                    // A path that cannot be resolved ends the whole discovery, not just this
                    // family. Families later in the order then get no descriptor.
                    return;
                }

                // Normal avaiability - find versions of files
                try
                {
                    FileVersion = FileVersionInfo.GetVersionInfo(EmulatorPath).ProductVersion;
                    IsFileVersionAvailable = true;
                }
                catch (Exception)
                { }

                if (currentSensorSeries.IsEmulatable)
                {
                    // Emulator descriptors are always addressed on the loopback address.
                    newDescriptor = new EmulatorDescriptor(currentSensorSeries,
                                                           ExecutableInfo,
                                                           FileVersion,
                                                           ipAddress: new IPv4Address(127, 0, 0, 1),
                                                           isAvailable: IsFileVersionAvailable);
                    AddEmulatorDescriptor(newDescriptor);
                }

            }   // End of For
        
        
        }   // End of Method

        public ObservableCollection<EmulatorDescriptor> EmulatorDescriptors { get { return _EmulatorDescriptors; } } 
    }
}
