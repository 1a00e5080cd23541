/*
 * Base for RFID reader drivers. Subclasses supply the version, ID and parameter reads. The
 * constructors bind the device to its comm link and address, set binary coding, and register four
 * word-typed memory areas (RESERVER, EPC, TID and USER), each with a per-read count of 1024.
 */
using SCADA.Drive;
using SCADA.Comm;

namespace SCADA.RFID
{
    public abstract class BaseRFID : BaseDevice
    {
        public abstract T ReadVersion<T>();
        public abstract string ReadID();
        public abstract T ReadParameter<T>();
        /// <summary>
        /// The string overload parses the address as a decimal int before chaining. Non-numeric or
        /// out-of-range text makes int.Parse throw before the other constructor runs.
        /// </summary>
        protected BaseRFID(IComm comm, string address)
            : this(comm, int.Parse(address))
        {

        }
        public BaseRFID(IComm commWay, int address)
        {
            Comm = commWay;
            DeviceAddress = address;
            CodeType = SCADA.CodeType.Bin;

            // Areas are appended to the inherited RegAreas in this order. Nothing here clears the
            // list first.
            RegAreas.Add(new RegArea()
            {
                AreaName = "RESERVER",
                AreaDescription = "保留区域",
                AddressWidth = AddressWidth.AddressLayoutInt32,
                RegDataType = RegDataType.Word,
                OnceReadCnt = 1024
            });

            RegAreas.Add(new RegArea()
            {
                AreaName = "EPC",
                AreaDescription = "EPC区域",
                AddressWidth = AddressWidth.AddressLayoutInt32,
                RegDataType = RegDataType.Word,
                OnceReadCnt = 1024
            });

            RegAreas.Add(new RegArea()
            {
                AreaName = "TID",
                AreaDescription = "TID区域",
                AddressWidth = AddressWidth.AddressLayoutInt32,
                RegDataType = RegDataType.Word,
                OnceReadCnt = 1024
            });

            RegAreas.Add(new RegArea()
            {
                AreaName = "USER",
                AreaDescription = "USR区域",
                AddressWidth = AddressWidth.AddressLayoutInt32,
                RegDataType = RegDataType.Word,
                OnceReadCnt = 1024
            });
        }
    }
}
