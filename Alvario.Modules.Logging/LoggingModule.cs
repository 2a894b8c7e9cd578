/*
 * Registers the logging services in the Unity container with ContainerControlledLifetimeManager,
 * so every resolve of ILoggingOperation returns one shared LoggingController and every resolve of
 * IMyComputerLogger returns one shared MyComputerLogger.
 */
using Alvario.Infrastructure.Interfaces;
using Alvario.Modules.Logging.Loggers;
using Unity;
using Unity.Lifetime;

namespace Alvario.Modules.Logging
{
    public class LoggingModule: IModule
    {
        public LoggingModule() { }

        public void Register(IUnityContainer container)
        {
            container.RegisterType<ILoggingOperation, LoggingController>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMyComputerLogger, MyComputerLogger>(new ContainerControlledLifetimeManager());
        }
    }
}
