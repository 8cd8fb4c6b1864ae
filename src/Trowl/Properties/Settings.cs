using System.Configuration;

namespace Trowl.Properties {

    internal sealed partial class Settings {

        /// <summary>
        /// Mono's settings provider writes a setting that still holds its default as an empty value,
        /// which reads back as "" (hotkey_keys then loses its combination). Assigning every setting
        /// its own value before a save makes the provider write them all.
        /// </summary>
        public Settings() {
            this.SettingsSaving += (sender, e) => {
                foreach (SettingsProperty property in this.Properties) {
                    this[property.Name] = this[property.Name];
                }
            };
        }
    }
}
