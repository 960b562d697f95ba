/*
 * Envelope with short-named string fields, two untyped object payloads and a Clear flag; it has no
 * behavior.
 */
namespace BririRia.common.model
{
    public class MqttMessage
    {
        public string F { get; set; }
        public string K { get; set; }

        public string T { get; set; }
        public object D { get; set; }
        public string Dt { get; set; }
        public object DO { get; set; }
        public bool Clear { get; set; }
    }
}
