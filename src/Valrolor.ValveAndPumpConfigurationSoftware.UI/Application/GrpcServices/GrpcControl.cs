/*
 * Hosts the RemoteControl gRPC service inside the application through one shared object reached
 * via the static Grpc property. StartGrpcService builds and starts a Grpc.Core server on the host
 * name and a configured port. StopGrpcService shuts that server down, and both methods report
 * problems in warning message boxes. The stored server reference is the instance's only state:
 * IsGrpcServiceRunning is true exactly when it is set, and each change to it raises a notification
 * for bound UI.
 */
using System;
using System.Configuration;
using System.Windows;
using Grpc.Core;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.GrpcServices
{
    public class GrpcControl: NotifyPropertyChangedItem
    {
        /// <summary>
        /// Created on the first read of Grpc and never reset; the private constructor leaves that
        /// property as the only way to get an instance.
        /// </summary>
        private static GrpcControl instance;
        private Grpc.Core.Server _grpcServer= null;

        private GrpcControl()
        {
        }

        public static GrpcControl Grpc
        {
            get
            {
                if (instance == null)
                {
                    instance = new GrpcControl();
                }

                return instance;
            }
        }

        public void StartGrpcService(bool otherInstanceIsRunning)
        {
            var otherInstance = otherInstanceIsRunning ? " \r\nApplication already running!" : "";
            // Any stored server counts as running, so a second start is refused before a new
            // server is built.
            if (this.IsGrpcServiceRunning)
            {
                MessageBox.Show($"gRPC services is already running!", $"Start of gRPC services failed!", MessageBoxButton.OK,MessageBoxImage.Warning);
                return;
            }
            if (!ApplicationContext.IsUserInValrolorDomain())
            {
                MessageBox.Show($"gRPC services is for Valrolor internal only!", $"Start of gRPC services failed!", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                var portFromConfig= ConfigurationManager.AppSettings["GrpcPort"];
                // This default is replaced only when the GrpcPort app setting parses as an int:
                // "50200" gives 50200, while a missing value or "abc" keeps 50100.
                var portNumber = 50100;

                if (!string.IsNullOrEmpty(portFromConfig) && int.TryParse(portFromConfig, out var port) )
                {
                    portNumber = port;
                }

                var server = new Grpc.Core.Server
                {
                    Services = { RemoteControl.BindService(new RemoteControlService()) },
                    Ports = { new ServerPort(ApplicationContext.GetHostName(), portNumber, ServerCredentials.Insecure) }
                };

                // The server is stored before Start so that if Start throws, the catch block can
                // still shut it down and clear it, which sets IsGrpcServiceRunning back to false.
                this.GrpcServer = server;

                this.GrpcServer?.Start();
            }
            catch (Exception exception)
            {
                this.GrpcServer?.ShutdownAsync().Wait(1000);
                this.GrpcServer = null;
                MessageBox.Show($"{exception.Message}{otherInstance}", $"Start of gRPC services failed!", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public void StopGrpcService(bool showMessageBox=false)
        {
            var timeout_ms = 1000;
            if (this.GrpcServer == null & showMessageBox)
            {
                MessageBox.Show($"gRPC services already stopped!", "Stop gRPC failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // With no server this is true through the ?? default; otherwise Wait returns false if
            // shutdown is unfinished after 1000 ms. The reference is cleared in either case.
            var _isStopped = this.GrpcServer?.ShutdownAsync().Wait(timeout_ms)??true;
            this.GrpcServer = null;
            if (!_isStopped & showMessageBox)
            {
                MessageBox.Show($"Stop of gRPC services not finished after {timeout_ms}ms!", "Stop gRPC failed", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }


        public bool IsGrpcServiceRunning
        {
            get
            {
                return GrpcServer != null;
            }
        }

        private Server GrpcServer
        {
            get => _grpcServer;
            set
            {
                // The notification is raised under IsGrpcServiceRunning's name because that
                // property is derived from this field.
                if (value != _grpcServer)
                {
                    _grpcServer = value;
                    OnPropertyChanged(nameof(IsGrpcServiceRunning));
                }
            }
        }

    }
}
