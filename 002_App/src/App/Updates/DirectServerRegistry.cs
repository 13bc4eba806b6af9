/*
 * Adds a highlight server to the DirectContext3D multi-server service and puts it in the active
 * set, and reverses both steps on unregistration. Registration throws on a null server, while
 * unregistration quietly ignores null servers and any failure.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.DB.DirectContext3D;
using Resources;

namespace App.Updates
{
    /// <summary>
    /// Register and activate Direct Context 3D highlight server.
    /// </summary>
    public static class DirectServerRegistry
    {
        public static void RegisterServer(HighlightSegmentCornersColorDirectContextServer server)
        {
            if (server == null)
                throw new ArgumentNullException(StringTable.CachedText032());

            // The DirectContext3D service is fetched and cast to the multi-server form, because
            // that form is what supports more than one active server.
            var service = (MultiServerService)ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService);
            
            service.AddServer(server);

            // Adding a server does not make it active, so its id is appended to the active list
            // only when missing; this keeps repeated registrations from duplicating the id.
            var activeServerIds = service.GetActiveServerIds();
            var serverId = server.GetServerId();
            if (!activeServerIds.Contains(serverId))
            {
                activeServerIds.Add(serverId);
                service.SetActiveServers(activeServerIds);
            }
        }

        public static void UnregisterServer(HighlightSegmentCornersColorDirectContextServer server)
        {
            if (server == null)
                return;

            try
            {
                var service = (MultiServerService)ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService);
                if (service != null)
                {
                    // The id is taken out of the active set before the server is removed, which
                    // reverses the order used by RegisterServer.
                    var serverId = server.GetServerId();
                    var activeServerIds = service.GetActiveServerIds();
                    if (activeServerIds.Contains(serverId))
                    {
                        activeServerIds.Remove(serverId);
                        service.SetActiveServers(activeServerIds);
                    }
                    service.RemoveServer(serverId);
                }
            }
            catch
            {
                // Service removal may fail if already removed or application is closing.
            }
        }
    }
}
