/*
 * Base for six-axis robot drivers. It defines twelve listen registers, one angle and one torque
 * for each joint J1 to J6, and registers them with a double view type in the constructor so that
 * subclasses can fill their values while scanning. Writing is not supported: WriteReg reports
 * false for any register name. ReadNReg passes straight through to the base device.
 */
using System;
using SCADA.Comm;
using SCADA.Drive;

namespace SCADA.Robot
{
    public abstract class BaseRobot : BaseDevice
    {
        /// <summary>
        /// nameof makes each constant equal its own identifier, for example "J1Angle". Subclasses
        /// that build keys such as $"J{i+1}Angle" depend on this exact spelling.
        /// </summary>
        internal const string J1Angle = nameof(J1Angle);
        internal const string J2Angle = nameof(J2Angle);
        internal const string J3Angle = nameof(J3Angle);
        internal const string J4Angle = nameof(J4Angle);
        internal const string J5Angle = nameof(J5Angle);
        internal const string J6Angle = nameof(J6Angle);

        internal const string J1Torque = nameof(J1Torque);
        internal const string J2Torque = nameof(J2Torque);
        internal const string J3Torque = nameof(J3Torque);
        internal const string J4Torque = nameof(J4Torque);
        internal const string J5Torque = nameof(J5Torque);
        internal const string J6Torque = nameof(J6Torque);

        /// <summary>
        /// Rejects every write without touching the link. The bool is implicitly converted to
        /// ExecuteResult&lt;bool&gt;.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            return false;
        }

        /// <summary>
        /// Comm is assigned before the registers are added. Units are left empty, and each
        /// annotation names the joint with 角度 for angle or 力矩 for torque.
        /// </summary>
        protected BaseRobot(IComm comm)
        {
            Comm = comm;
            {
                ListenReg.Add(J1Angle, new RegInfo() { Comment = new RegAnnotation() { ViewType = RegViewType.Double, Unit = "", Annotation = "J1角度" }, RegName = J1Angle });
                ListenReg.Add(J2Angle, new RegInfo() { Comment = new RegAnnotation() { ViewType = RegViewType.Double, Unit = "", Annotation = "J2角度" }, RegName = J2Angle });
                ListenReg.Add(J3Angle, new RegInfo() { Comment = new RegAnnotation() { ViewType = RegViewType.Double, Unit = "", Annotation = "J3角度" }, RegName = J3Angle });
                ListenReg.Add(J4Angle, new RegInfo() { Comment = new RegAnnotation() { ViewType = RegViewType.Double, Unit = "", Annotation = "J4角度" }, RegName = J4Angle });
                ListenReg.Add(J5Angle, new RegInfo() { Comment = new RegAnnotation() { ViewType = RegViewType.Double, Unit = "", Annotation = "J5角度" }, RegName = J5Angle });
                ListenReg.Add(J6Angle, new RegInfo() { Comment = new RegAnnotation() { ViewType = RegViewType.Double, Unit = "", Annotation = "J6角度" }, RegName = J6Angle });
            }
            {
                ListenReg.Add(J1Torque, new RegInfo() { Comment = new RegAnnotation() { ViewType = RegViewType.Double, Unit = "", Annotation = "J1力矩" }, RegName = J1Torque });
                ListenReg.Add(J2Torque, new RegInfo() { Comment = new RegAnnotation() { ViewType = RegViewType.Double, Unit = "", Annotation = "J2力矩" }, RegName = J2Torque });
                ListenReg.Add(J3Torque, new RegInfo() { Comment = new RegAnnotation() { ViewType = RegViewType.Double, Unit = "", Annotation = "J3力矩" }, RegName = J3Torque });
                ListenReg.Add(J4Torque, new RegInfo() { Comment = new RegAnnotation() { ViewType = RegViewType.Double, Unit = "", Annotation = "J4力矩" }, RegName = J4Torque });
                ListenReg.Add(J5Torque, new RegInfo() { Comment = new RegAnnotation() { ViewType = RegViewType.Double, Unit = "", Annotation = "J5力矩" }, RegName = J5Torque });
                ListenReg.Add(J6Torque, new RegInfo() { Comment = new RegAnnotation() { ViewType = RegViewType.Double, Unit = "", Annotation = "J6力矩" }, RegName = J6Torque });
            }
        }
        /// <summary>
        /// Forwards the register name and length unchanged to the base implementation.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, RegInfo> ReadNReg(string regName, int length = 1)
        {
            return base.ReadNReg(regName, length);
        }

    }
}
