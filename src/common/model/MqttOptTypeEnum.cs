/*
 * Integer codes 1, 2 and 3 for add, modify and delete, held as class constants that fit the int?
 * MqttOptType property.
 */
namespace BririRia.common.model
{
    public class MqttOptTypeEnum
    {
        public const int Add = 1;
        public const int Modify = 2;
        public const int Delete = 3;
    }
}
