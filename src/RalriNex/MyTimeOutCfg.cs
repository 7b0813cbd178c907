/*
 * Keeps five millisecond timeouts (connect, disconnect, application, read record, send record) and
 * clamps every stored and returned value to a per-instance floor of at least 1000. A root instance
 * starts all five at that floor and then loads overrides from a capabilities source, filling gaps
 * from other timeouts. A child instance copies its parent's floor and values, then overrides only
 * what its capabilities source or table supplies. Missing read and send timeouts follow the
 * application timeout when that value was found, or on the root's first load.
 */
using System;

namespace Telbetec.RalriNex {

    sealed class MyTimeOutCfg {
        /// <summary>
        /// Class-wide lower bound; no instance floor can go below it.
        /// </summary>
        const int minClassTimeOutValue = 1000; // ms
        /// <summary>
        /// Floor applied by every getter and setter; a child copies its parent's floor, so a whole
        /// chain shares one floor.
        /// </summary>
        readonly int minUserTimeOutValue;

        int connect;
        int disconnect;
        int application;
        int readRecord;
        int sendRecord;

        public int Connect {
            // Clamped both on write and on read. For example, with a floor of 1500, setting 800
            // stores 1500, and this getter also returns 1500.
            get { return Math.Max(minUserTimeOutValue, connect); }
            private set {
                connect = Math.Max(minUserTimeOutValue, value);
            }
        }

        public int Disconnect {
            get { return Math.Max(minUserTimeOutValue, disconnect); }
            private set {
                disconnect = Math.Max(minUserTimeOutValue, value);
            }
        }

        public int Application {
            get { return Math.Max(minUserTimeOutValue, application); }
            private set {
                application = Math.Max(minUserTimeOutValue, value);
            }
        }

        public int ReadRecord {
            get { return Math.Max(minUserTimeOutValue, readRecord); }
            private set {
                readRecord = Math.Max(minUserTimeOutValue, value);
            }
        }

        public int SendRecord {
            get { return Math.Max(minUserTimeOutValue, sendRecord); }
            private set {
                sendRecord = Math.Max(minUserTimeOutValue, value);
            }
        }

        public readonly MyTimeOutCfg parent;

        /// <summary>
        /// Falls back to this instance for a root, so callers always get a non-null configuration.
        /// </summary>
        public MyTimeOutCfg Parent { get { return parent ?? this; } }

        public MyTimeOutCfg(ICapabilities source) : this(source, MyTimeOutCfg.minClassTimeOutValue) {}

        public MyTimeOutCfg(ICapabilities source, int customMinUserTimeout) {
            // A custom minimum can only raise the floor: 500 gives 1000, while 2000 gives 2000.
            minUserTimeOutValue = Math.Max(MyTimeOutCfg.minClassTimeOutValue, customMinUserTimeout);
            parent = null;
            // Every value starts at the floor so that any key missing from the source still leaves
            // a valid timeout.
            this.Connect = minUserTimeOutValue;
            this.Disconnect = minUserTimeOutValue;
            this.Application = minUserTimeOutValue;
            this.ReadRecord = minUserTimeOutValue;
            this.SendRecord = minUserTimeOutValue;
            this.LoadValues(source, true);
        }

        public MyTimeOutCfg(ICapabilities source, MyTimeOutCfg parent) {
            if (parent == null) { throw new ArgumentNullException(nameof(parent)); }
            this.parent = parent;
            // The floor is copied before the setters run, because each setter clamps against it.
            minUserTimeOutValue = parent.minUserTimeOutValue;
            this.Connect = parent.Connect;
            this.Disconnect = parent.Disconnect;
            this.Application = parent.Application;
            this.ReadRecord = parent.ReadRecord;
            this.SendRecord = parent.SendRecord;
            if (source != null) {
                // firstInit is false here, so keys missing from the source keep the parent's
                // values, except read and send, which follow a newly found AppTimeOut.
                this.LoadValues(source, false);
            }
        }

        public MyTimeOutCfg(TableInfo source, IGetValueByType reference, MyTimeOutCfg parent) {
            if (parent == null) { throw new ArgumentNullException(nameof(parent)); }
            this.parent = parent;
            minUserTimeOutValue = parent.minUserTimeOutValue;
            this.Connect = parent.Connect;
            this.Disconnect = parent.Disconnect;
            this.Application = parent.Application;
            this.ReadRecord = parent.ReadRecord;
            this.SendRecord = parent.SendRecord;
            this.LoadValues(source, reference);
        }

        /// <summary>
        /// The order of the steps matters: the Disconnect fallback reads Connect, Application reads
        /// both, and ReadRecord and SendRecord read Application.
        /// </summary>
        void LoadValues(ICapabilities source, bool firstInit) {
            if (source == null) { throw new ArgumentNullException(nameof(source)); }
            const eGRetVal retValGood = eGRetVal.AllOk;

            int tmp;
            //ConnectTimeOut
            if (source.GetValue("ConnectTimeOut", out tmp) == retValGood) {
                this.Connect = tmp;
            }

            //DisconnectTimeOut
            if (source.GetValue("DisconnectTimeOut", out tmp) == retValGood) {
                this.Disconnect = tmp;
            } else if (firstInit) {
                // On the root only, a missing DisconnectTimeOut copies the connect value, e.g.
                // ConnectTimeOut 5000 gives Disconnect 5000.
                this.Disconnect = this.Connect;
            }

            //DeviceInfo['AppTimeOut']
            bool isAppTimeOutInCapabilities;
            if (source.GetValue("AppTimeOut", out tmp) == retValGood) {
                this.Application = tmp;
                isAppTimeOutInCapabilities = true;
            } else {
                if (firstInit) {
                    // Takes the larger of the two, e.g. Connect 5000 and Disconnect 3000 give
                    // Application 5000.
                    this.Application = Math.Max(this.Connect, this.Disconnect);
                }
                isAppTimeOutInCapabilities = false;
            }

            //ReadRecordTimeOut 
            if (source.GetValue("ReadRecordTimeOut", out tmp) == retValGood) {
                this.ReadRecord = tmp;
            } else if (firstInit || isAppTimeOutInCapabilities) {
                this.ReadRecord = this.Application;
            }

            //SendRecordTimeOut                
            if (source.GetValue("SendRecordTimeOut", out tmp) == retValGood) {
                this.SendRecord = tmp;
            } else if (firstInit || isAppTimeOutInCapabilities) {
                this.SendRecord = this.Application;
            }
        }

        void LoadValues(TableInfo source, IGetValueByType reference) {
            if (source == null) { throw new ArgumentNullException(nameof(source)); }
            const eGRetVal retValGood = eGRetVal.AllOk;

            int tmp;
            //TimeOut 
            bool isAppTimeOutInCapabilities;
            // TimeOut wins; AppTimeOut is read only when TimeOut is missing or fails. Both go
            // through the formula-aware lookup, so values may use '$' references resolved by
            // reference.
            if (source.GetTableProperty("TimeOut", out tmp, reference) == retValGood ||
                source.GetTableProperty("AppTimeOut", out tmp, reference) == retValGood
                ) {
                this.Application = tmp;
                isAppTimeOutInCapabilities = true;
            } else {
                isAppTimeOutInCapabilities = false;
            }

            //ReadRecordTimeOut 
            if (source.GetTableProperty("ReadRecordTimeOut", out tmp, reference) == retValGood) {
                this.ReadRecord = tmp;
            } else if (isAppTimeOutInCapabilities) {
                this.ReadRecord = this.Application;
            }

            //SendRecordTimeOut                
            if (source.GetTableProperty("SendRecordTimeOut", out tmp, reference) == retValGood) {
                this.SendRecord = tmp;
            } else if (isAppTimeOutInCapabilities) {
                this.SendRecord = this.Application;
            }
        }
    }
}
