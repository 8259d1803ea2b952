/*
 * Opt holds a weapon value: the shipped value, or a config entry that is read again on every
 * access, so a reloaded file takes effect without binding again. Settings.Bind creates entries
 * only while Expose is true, so Expose must be set before binding.
 */
using BepInEx.Configuration;

namespace DualWeapons
{
    // One weapon setting: the shipped value, or the value of the config entry created by Settings.Bind when tuning
    // is exposed.
    internal sealed class Opt<T>
    {
        readonly ConfigEntry<T> _entry;
        readonly T _value;

        internal Opt(T value, ConfigEntry<T> entry = null) { _value = value; _entry = entry; }
        /// <summary>
        /// The entry is read on each call, never cached.
        /// </summary>
        internal T Value { get { return _entry == null ? _value : _entry.Value; } }
    }

    internal static class Settings
    {
        internal static bool Expose;

        internal static Opt<T> Fixed<T>(T value) { return new Opt<T>(value); }

        internal static Opt<T> Bind<T>(ConfigFile cfg, string section, string key, T value, string description, AcceptableValueBase range = null)
        {
            if (!Expose) return new Opt<T>(value);
            return new Opt<T>(value, cfg.Bind(section, key, value, new ConfigDescription(description, range)));
        }
    }
}
