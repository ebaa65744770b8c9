/*
 * Declares how a config editor exposes the cash drawer description it edits.
 */
using Quavonix.DeviceCentral.Common;

namespace Quavonix.DeviceCenterAdminTool
{
    public interface IConfigEditor
    {
        CashDrawerDescription CashDrawerDescription { get; set; }
    }
}
