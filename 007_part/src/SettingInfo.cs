/*
 * A display pair whose ToString returns Name, so list controls show the name.
 */
namespace Braratec.Shared.Models
{
    public class SettingInfo
    {
        public string Name { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            return this.Name;
        }

    }
}
