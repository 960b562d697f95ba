/*
 * Change-notifying base entity with nullable delete and MQTT operation markers.
 */
namespace BririRia.common.model
{
    public class EntityBaseModel : NotifyPropertyChangedModel
    {
        public byte? DelFlag { get; set; }
        public int? MqttOptType { get; set; }
    }
}
