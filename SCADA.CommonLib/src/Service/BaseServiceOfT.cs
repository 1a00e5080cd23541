/*
 * Typed base for services whose configuration is a T. The base's untyped ServiceConfig reads and
 * writes the same Config field, and ConfigType reports typeof(T).
 */
using System;

namespace SCADA.CommonLib.Service
{
    public abstract class BaseService<T> : BaseService where T : ObservableObject, new()
    {
        protected T Config;

        public override ObservableObject ServiceConfig
        {
            get
            {
                return Config;
            }
            set
            {
                // Assigning a config of another type throws InvalidCastException.
                Config = (T)value;
            }
        }

        public override Type ConfigType
        {
            get
            {
                return typeof(T);
            }
        }

        protected BaseService(T config) : base()
        {
            Config = config;
        }
    }
}
