/*
 * Declares the wrapped database that every forwarding member of DILDBV1 uses.
 */
using SCADA.CommonLib.Data.DIL;
using System.Linq.Expressions;

namespace DIL
{
    // 对于附加的code, 放置于此文件pratial中
    public partial class DILDBV1 : BaseDB
    {
        BaseDB innerDb = null;
        
    }
}
