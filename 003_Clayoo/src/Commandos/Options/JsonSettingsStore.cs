/*
 * Stores a settings object as a JSON string in the plug-in's settings under a key, and reads it
 * back. Save serializes through a memory stream with a color-replacing surrogate and stores the
 * resulting text. Load writes the stored text into a stream and deserializes it, returning the
 * defaults when nothing is stored.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace Clayoo.Commandos.Options
{
	class JsonSettingsStore {
		// Clayoo settings
		readonly Rhino.PlugIns.PlugIn m_plugin;

		// Settings
		internal JsonSettingsStore(Rhino.PlugIns.PlugIn plugin) {
			m_plugin = plugin;
		}

		// Write
		internal void Save<T>(string key, T defaults) {
			// Serialize
			var serializer = new DataContractJsonSerializer(typeof(T), new List<Type>(), Int32.MaxValue, true, new Gumballs.ColorReplaceSurrogate(), false);
			using (MemoryStream stream = new MemoryStream()) {
				serializer.WriteObject(stream, defaults);
				// WriteObject leaves the position at the end of the stream, so without rewinding
				// ReadToEnd would return an empty string.
				stream.Seek(0, SeekOrigin.Begin);
				
				string json = new StreamReader(stream).ReadToEnd();
				
				// Save
				m_plugin.Settings.SetString(key, json);
			}				
		}
        // Read
        internal T Load<T>(string key, T defaults) {
		    T settings = defaults;
			
            // Read
            string json = m_plugin.Settings.GetString(key);
			
			// An absent or empty stored string returns the defaults.
			if (String.IsNullOrEmpty(json)) {
				return defaults;
			}
			
			// Deserialize
			var serializer = new DataContractJsonSerializer(typeof(Clay4Rhino.App.Settings), new List<Type>(), Int32.MaxValue, true, new Gumballs.ColorReplaceSurrogate(), false);
            using (MemoryStream stream = new MemoryStream()) {
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(json);
                // Flush pushes the writer's buffered text into the memory stream, and the rewind
                // lets ReadObject start at the first byte.
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);

                // The deserialized object is cast to T, so the call throws if the result is not a
                // T.
                settings = (T)serializer.ReadObject(stream);
            }
			
			return settings;
        }
	}
}
