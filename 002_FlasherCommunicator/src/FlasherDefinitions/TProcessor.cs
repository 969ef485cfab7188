/*
 * Target processor families; CommandFramer picks ID and product-code command bytes by member.
 */
namespace FlasherCommunicator.FlasherDefinitions
{
    public enum TProcessor
    {
        processor_M16C=0,
        processor_R8C,
        processor_M16C64,
        processor_M16C62P,
        processor_ARM
    }
}
