/*
 * Keeps a string-keyed settings map, saved with BinaryFormatter as calendar.bin in the given
 * folder. The constructor opens or creates the file and, if the file is not empty, deserializes a
 * Dictionary<string, object> through SettingsBinder and copies its entries. Callers then change
 * Values and call Save to write the whole map back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Calendar.Console
{
	public class SettingsWrapper
	{
		private const string SettingsFile = "calendar.bin";

		private string m_targetDirectory;
		private Dictionary<string, object> m_values;

		public SettingsWrapper(string directory)
		{
			m_targetDirectory = directory;

			m_values = new Dictionary<string, object>();

			// OpenOrCreate leaves an empty file on the first run, which yields an empty map; a
			// file that fails to deserialize makes the constructor throw.
			using (Stream stream = File.Open(m_targetDirectory + SettingsFile, FileMode.OpenOrCreate, FileAccess.ReadWrite))
			{
				if (stream.Length > 0)
				{
					IFormatter formatter = new BinaryFormatter();
					formatter.Binder = new SettingsBinder();
					Dictionary<string, object> map = (Dictionary<string, object>)formatter.Deserialize(stream);
					foreach (KeyValuePair<string, object> pair in map) m_values[pair.Key] = pair.Value;
				}
			}
		}

		public IDictionary<string, object> Values
		{
			get { return m_values; }
		}

		public void Save()
		{
			// Create truncates, so no stale bytes of longer old data stay at the end of the file.
			using (Stream stream = File.Open(m_targetDirectory + SettingsFile, FileMode.Create, FileAccess.ReadWrite))
			{
				IFormatter formatter = new BinaryFormatter();
				// Serialization does not use the binder, so any value put in Values is written;
				// types are checked only when reading.
				formatter.Serialize(stream, m_values);
			}
		}

		/// <summary>
		/// Resolves each type named in the stream and throws SerializationException unless it is a
		/// primitive, string, decimal or DateTime, the settings dictionary or its pair types, or a
		/// string comparer from the core library, which the dictionary needs in order to be
		/// rebuilt.
		/// </summary>
		private sealed class SettingsBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(typeName + ", " + assemblyName, false);
				if (type == null || !IsAllowed(type))
					throw new SerializationException("Type is not allowed in settings: " + typeName);
				return type;
			}

			private static bool IsAllowed(Type type)
			{
				if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))
					return true;
				if (type == typeof(Dictionary<string, object>) ||
					type == typeof(KeyValuePair<string, object>) ||
					type == typeof(KeyValuePair<string, object>[]))
					return true;
				return type.Assembly == typeof(object).Assembly && typeof(IEqualityComparer<string>).IsAssignableFrom(type);
			}
		}
	}
}
