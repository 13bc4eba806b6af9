using System;
using System.Collections;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    internal sealed partial class StagePalettes
    {
        /// <summary>
        /// One tick of the palette driver on Revit's idle pass: posts the toggle it asks for, and
        /// detaches itself once every wanted palette is verified or given up.
        /// </summary>
        private void OnIdling(object? sender, IdlingEventArgs e)
        {
            var application = sender as UIApplication;
            lock (_gate)
            {
                var step = _driver.Next(DateTime.UtcNow, IsVisibleAsRecorded);
                if (step.Kind == PaletteStepKind.Post)
                {
                    var command = CommandOf(step.Palette);
                    if (application != null && command != null && application.CanPostCommand(command))
                        application.PostCommand(command);
                    else
                        _driver.PostRefused(step.Palette);
                }
                else if (step.Kind == PaletteStepKind.Done && application != null)
                {
                    application.Idling -= OnIdling;
                    _subscribed = false;
                }
            }
        }

        /// <summary>
        /// The nested items of a split button, a list button or a row panel; <c>null</c> for an
        /// item that holds none.
        /// </summary>
        private static IEnumerable? Children(Autodesk.Windows.RibbonItem item)
        {
            return item.GetType().GetProperty("Items")?.GetValue(item) as IEnumerable;
        }
    }
}
