using System.Collections.Generic;

namespace Ralrarix.Kernel.UI
{
    /// <summary>
    /// 挑选结束回调，参数为选中的名称
    /// </summary>
    public delegate void OnSelectNamesDelegate(List<string> selectedNames);
}
