using System.Reflection.Emit;
using System.Linq.Expressions;

namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// 用于提供快速调用方法的指针句柄
    /// </summary>
    /// <param name="target">方法调用的外目实例</param>
    /// <param name="parameters">方法的参数</param>
    /// <returns>方法的返回值</returns>
    public delegate object FastInvokeHandler(object target, object[] parameters);

    /// <summary>
    /// 用于提供快速读取属性的缓存指针句柄
    /// </summary>
    /// <param name="target">提供属性的读取实例</param>
    /// <returns>属性的值</returns>
    public delegate object FastPropertyGetHandler(object target);

    /// <summary>
    /// 用于提供快速设置属性中的缓存指针句柄
    /// </summary>
    /// <param name="target">属性的设置实例</param>
    /// <param name="parameter">属性的值</param>
    public delegate void FastPropertySetHandler(object target, object parameter);

    /// <summary>
    /// 用于提取快速创建一个构造函数调用实例方法的指针句柄
    /// </summary>
    /// <returns>类型的实例</returns>
    public delegate object FastCreateInstanceHandler();
}
