// Something a vehicle carries in its hold zone and can make jump out.
namespace Zalritor {
    public interface IPassenger {
        void jumpOutOfHoldZone(bool doRemoveFromList);
    }
}
