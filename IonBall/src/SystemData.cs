/*
 * Persists the player's progress and settings as a data contract in the isolated storage file
 * IonBallData. FromFile reads it at start and SaveToFile overwrites it in full.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;

namespace IonBall
{
    [DataContract]
    public class SystemData
    {
        [DataMember]
        public bool GameHasBeenCompleted;

        [DataMember]
        public int LastLevel = 1;

        [DataMember]
        public int[] MenuSubIndexes = new int[10];

        [DataMember]
        public int ResumeLevel = 1;

        [DataMember]
        public int TipIndex;

        [DataMember]
        public int HiScore;

        public static SystemData FromFile()
        {
            SystemData data = null;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("IonBallData", FileMode.OpenOrCreate, store))
                {
                    // OpenOrCreate creates the file on first run. An empty file, or an object that
                    // is not a SystemData, leaves data null, so the defaults below are used, such
                    // as a LastLevel and ResumeLevel of 1.
                    if (stream.Length > 0)
                    {
                        DataContractSerializer serializer = new DataContractSerializer(typeof(SystemData));
                        data = serializer.ReadObject(stream) as SystemData;
                    }
                }
            }
            if (data == null)
            {
                data = new SystemData();
            }
            return data;
        }

        public void SaveToFile()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates any existing file, so each save replaces the previous
                // one completely.
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("IonBallData", FileMode.Create, store))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(SystemData));
                    serializer.WriteObject(stream, this);
                }
            }
        }
    }
}
