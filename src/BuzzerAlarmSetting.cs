/*
 * Holds an on/off flag for a buzzer alarm and a count of alarm seconds.
 */
namespace PellaRa.LineGene.Services
{
    public class BuzzerAlarmSetting
    {
        public bool IsAlarmEnabled { get; set; }

        public int AlarmSeconds { get; set; }
    }
}
