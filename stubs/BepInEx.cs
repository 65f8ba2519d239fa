// Stand-in for the BepInEx loader, which can't be had here: the plug-in's base class, its
// attributes and a config file that is kept in memory (nothing is read from or written to disk).
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID)
        {
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; } = new ConfigFile();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), object> m_entries = new Dictionary<(string, string), object>();

        /// <summary>
        /// The same section and key give the same entry, whatever default is given again.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!m_entries.TryGetValue((section, key), out object entry))
            {
                entry = new ConfigEntry<T>(defaultValue, configDescription);
                m_entries[(section, key)] = entry;
            }

            return (ConfigEntry<T>)entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }
    }

    public class ConfigEntry<T>
    {
        private readonly AcceptableValueBase m_acceptable;

        private T m_value;

        internal ConfigEntry(T defaultValue, ConfigDescription description)
        {
            m_acceptable = description?.AcceptableValues;
            Value = defaultValue;
        }

        /// <summary>
        /// A value outside the acceptable range is moved to its nearest end.
        /// </summary>
        public T Value
        {
            get => m_value;
            set => m_value = m_acceptable == null ? value : (T)m_acceptable.Clamp(value);
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            AcceptableValues = acceptableValues;
        }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T m_min;

        private readonly T m_max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            m_min = minValue;
            m_max = maxValue;
        }

        public override object Clamp(object value)
        {
            T given = (T)value;
            return given.CompareTo(m_min) < 0 ? m_min : given.CompareTo(m_max) > 0 ? m_max : given;
        }
    }
}
