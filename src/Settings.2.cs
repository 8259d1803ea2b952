using BepInEx.Configuration;

namespace DualWeapons
{
    /// <summary>
    /// Holds a value that is either just a constant, or (in debug mode) a config
    /// entry bound to the same default.
    /// </summary>
    internal sealed class Opt<T>
    {
        private readonly ConfigEntry<T> _entry;
        private readonly T _value;

        /// <summary>
        /// Without an entry the value is fixed for the life of the object; with one, every read
        /// returns the entry's current value, so reloads show through.
        /// </summary>
        internal Opt(T value, ConfigEntry<T> entry = null)
        {
            _value = value;
            _entry = entry;
        }

        internal T Value => _entry != null ? _entry.Value : _value;
    }

    internal static class Settings
    {
        /// <summary>Master switch for the per-weapon settings being exposed in config.</summary>
        internal static bool Expose;

        internal static Opt<T> Fixed<T>(T value)
        {
            return new Opt<T>(value);
        }

        internal static Opt<T> Bind<T>(ConfigFile cfg, string section, string key, T value, string description,
            AcceptableValueBase range = null)
        {
            // With Expose off nothing is bound, so the per-weapon keys are never written to the
            // config file.
            if (!Expose)
            {
                return new Opt<T>(value);
            }
            var entry = cfg.Bind(section, key, value, new ConfigDescription(description, range));
            return new Opt<T>(value, entry);
        }
    }
}
