/*
 * Holds the player's options and best map times, pushes volume changes into the running game, and
 * keeps everything in an XML file on a storage device. Load asks the user for a device
 * asynchronously, and the file is read when that choice comes back. Save writes the whole state;
 * AddMapRecord and ResetMapTimes call it straight away. In trial mode neither Load nor Save
 * touches storage, so defaults and records last only for the session.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace ObmeVia
{
    public class Settings
    {
        /// <summary>
        /// The running game.
        /// </summary>
        private static ObmeVia Game { get { return ObmeVia.Game; } }

        private int effectVolume = 10;
        /// <summary>
        /// Setting the volume also pushes it to the game at once, so values applied by DoLoad take
        /// effect without further calls.
        /// </summary>
        public int EffectVolume
        {
            get { return effectVolume; }
            set { effectVolume = value; Game.SoundVolume = value; }
        }
	
        private int musicVolume = 10;
        public int MusicVolume
        {
            get { return musicVolume; }
            set { musicVolume = value; Game.MusicVolume = value; }
        }

        private int controllerSensitivity = 5;
        public int ControllerSensitivity
        {
            get { return controllerSensitivity; }
            set { controllerSensitivity = value; }
        }

        private bool rotationInverted = false;
        public bool RotationInverted
        {
            get { return rotationInverted; }
            set { rotationInverted = value; }
        }

        // Chosen storage device
        private StorageDevice storageDevice;

        // Map records
        public struct MapRecord
        {
            public string name;
            public int time;
        }

        // Settings
        public struct SettingsFile
        {
            /// <summary>
            /// XmlSerializer writes these public fields under their own names. Renaming one leaves
            /// its saved value unread, and changing a type can make the whole file fail to load.
            /// </summary>
            public int effectVolume;
            public int musicVolume;
            public int controllerSensitivity;
            public bool rotationInverted;
            public List<MapRecord> mapRecords;
        }

        private List<MapRecord> mapRecords = new List<MapRecord>();

        // Constructor
        public Settings()
        {
        }

        // Load local settings
        public void Load()
        {
            // In trial mode no device is chosen, so storageDevice stays unset and the defaults
            // remain.
            if (Guide.IsTrialMode)
            {
                return;
            }

            // Choose storage device
            Guide.BeginShowStorageDeviceSelector(OnDeviceSelected, null);
        }

        /// <summary>
        /// Selector callback; it runs when the user's choice completes, not during Load.
        /// </summary>
        private void OnDeviceSelected(IAsyncResult selectionResult)
        {
            storageDevice = Guide.EndShowStorageDeviceSelector(selectionResult);
            DoLoad();
        }

        private void DoLoad()
        {
            // Any failure, such as a missing file on first run or a malformed file, is printed and
            // leaves the current values. Values are applied only after Deserialize returns, so a
            // bad file changes nothing.
            try
            {
                using StorageContainer container = storageDevice.OpenContainer("ObmeVia");
                string filePath = Path.Combine(container.Path, "settings.dat");

                // Load settings; the file and the container close also when this throws
                using FileStream f = File.Open(filePath, FileMode.Open);
                XmlSerializer xs = new XmlSerializer(typeof(SettingsFile));
                SettingsFile file = (SettingsFile)xs.Deserialize(f);

                // Apply settings
                EffectVolume = file.effectVolume;
                MusicVolume = file.musicVolume;
                ControllerSensitivity = file.controllerSensitivity;
                RotationInverted = file.rotationInverted;
                mapRecords = file.mapRecords;

                // What the hell. You can set mapRecords to null in the file?
                if (mapRecords == null)
                {
                    mapRecords = new List<MapRecord>();
                }

                // Close file
                f.Close();
                container.Dispose();
            }
            catch (Exception e)
            {
                // Leave default settings
                Console.WriteLine(e.Message);
            }
        }

        // Save current settings
        public void Save()
        {
            if (Guide.IsTrialMode)
            {
                return;
            }

            try
            {
                using StorageContainer container = storageDevice.OpenContainer("ObmeVia");
                string filePath = Path.Combine(container.Path, "settings.dat");

                // Save settings; the file and the container close also when this throws
                using FileStream f = File.Open(filePath, FileMode.Create);
                SettingsFile file = new SettingsFile();
                file.effectVolume = EffectVolume;
                file.musicVolume = MusicVolume;
                file.controllerSensitivity = ControllerSensitivity;
                file.rotationInverted = RotationInverted;
                file.mapRecords = mapRecords;
                XmlSerializer xs = new XmlSerializer(typeof(SettingsFile));
                // FileMode.Create has emptied any earlier file, so each save replaces the whole
                // previous contents.
                xs.Serialize(f, file);

                // Close file
                f.Close();
                container.Dispose();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        // Add a new record
        public void AddMapRecord(string mapName, int time, GameTime gameTime)
        {
            // Find old record
            int i;
            // A lower time is better. A stored 5000 and a new 4200 removes the old entry, and 4200
            // is appended at the end of the list. A new 6000, or an equal 5000, returns with
            // nothing changed. A map with no entry always gets one.
            for(i = 0; i < mapRecords.Count; i++)
            {
                // Found it
                if(mapRecords[i].name == mapName)
                {
                    // The new record is better
                    if(mapRecords[i].time > time)
                    {
                        mapRecords.RemoveAt(i);
                    }
                    else
                    {
                        // The new record is NOT better
                        return;
                    }

                    break;
                }
            }

            // Play fancy new record stuff
            Game.NewRecordCue.Play();
            // Reached for every accepted time, including a map's first one.
            Game.RecordMessageDuration = 5000;
            Game.ChangeLocalPlayerAvatarAnimation(AvatarAnimationPreset.Celebrate);

            // Add new record to list
            MapRecord mr;
            mr.name = mapName;
            mr.time = time;
            mapRecords.Add(mr);

            Save();
        }

        /// <summary>
        /// Returns the time of the first entry with this name, or -1 when the map has none, so
        /// callers must treat -1 as no record.
        /// </summary>
        public int GetMapRecord(string mapName)
        {
            // Find record
            for (int i = 0; i < mapRecords.Count; i++)
            {
                // Found it
                if (mapRecords[i].name == mapName)
                {
                    return mapRecords[i].time;
                }
            }

            // Not found
            return -1;
        }

        /// <summary>
        /// Clears every record and saves at once, so outside trial mode the reset persists.
        /// </summary>
        public void ResetMapTimes()
        {
            mapRecords.Clear();
            Save();
        }
    }
}
