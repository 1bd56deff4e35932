/*
 * Describes where an objective navigates: a destination type, a name, and an ID that defaults to
 * -1; the shared None instance has type None, an empty name and ID -1.
 */
namespace TorviVia
{
    public class ObjectiveDestination
    {
        public ObjectiveDestination(ObjectiveDestinationType type, string destinationName, int id = -1)
        {
            DestinationType = type;
            DestinationName = destinationName;
            ID = id;
        }
        public ObjectiveDestinationType DestinationType;
        public string DestinationName = string.Empty;
        public int ID = -1;
        // Constants
        public static ObjectiveDestination None = new ObjectiveDestination(ObjectiveDestinationType.None, string.Empty, -1);
    }

}
