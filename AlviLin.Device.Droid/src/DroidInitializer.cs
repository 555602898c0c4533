/*
 * Registers the Android implementations of the device abstractions with the Prism container, so
 * shared code that asks for file paths, device info, location updates, logging, signing, files or
 * notifications gets these platform classes.
 */
using AlviLin.Device.Droid.DependencyServices;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;
using Prism.Ioc;

namespace AlviLin.Device.Droid
{
    public class DroidInitializer : Prism.IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry container)
        {
            container.Register<IPlatformFilePath, AndroidPlatformPath>();
            container.Register<IDeviceInfoService, AndroidDeviceInfoService>();
            container.Register<ILocationUpdater, AndroidLocationUpdater>();
            container.Register<INLogManager, NLogManager>();
            container.Register<ISignService, AndroidSignatureService>();
            container.Register<AFileService, AndroidFileService>();
            container.Register<INotification, AndroidNotificationService>();
        }
    }
}
