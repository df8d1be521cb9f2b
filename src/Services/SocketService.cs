/*
 * Keeps one TCP connection to the billing server in StaticData.Connection and exchanges JSON
 * messages over it as UTF-8 bytes. InitSocket must run first: it builds the connection from
 * config, hooks the receive handler and starts a timer. That timer keeps trying to connect and
 * announces the client with a Connect message after each successful connect. Incoming messages are
 * decoded and passed to SocketDataHelper on a pool thread. Every outgoing message is stamped with
 * the machine name, local IP and MAC before it is serialized.
 */
using EvlaNia.Data;
using EvlaNia.Helpers;
using EvlaNia.Models.SocketModel;
using Newtonsoft.Json;
using SocketSharp;
using SocketSharp.Tcp;
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

namespace EvlaNia.Services
{
    public static class SocketService
    {
        /// <summary>
        /// Public so other code can reach the timer; InitSocket sets its interval and its only
        /// handler.
        /// </summary>
        public static System.Timers.Timer socketConnectTimer = new System.Timers.Timer();
        public static void InitSocket()
        {
            string iptext = Config.GetString("Connection", "IpAddress");
            ushort port = Config.GetUshort("Connection", "Port");

            StaticData.Connection = new TCPConnection(iptext, port);
            StaticData.Connection.OnConnected += OnConnected;
            StaticData.Connection.OnReceive += OnReceive;
            StaticData.Connection.ReconnectTryCount = -1;

            socketConnectTimer.Interval = 3000;
            // The handler stops the timer while it works and starts it again at the end, so
            // attempts never overlap. While connected it waits another 3 seconds, so checks then
            // run about every 6 seconds.
            socketConnectTimer.Elapsed += (sender, e) =>
            {
                Task.Run(async () =>
                {
                    try
                    {
                        socketConnectTimer.Stop();
                        LogHelper.WriteLine("Connected");
                        if (!StaticData.Connection.Open)
                        {
                            LogHelper.WriteLine("Connected");
                            try
                            {
                                // A failed connect is reported through Debug.Fail, and the attempt
                                // falls through to the Open check below.
                                await StaticData.Connection.ConnectAsync();
                            }
                            catch(Exception ex)
                            {
                                Debug.Fail(ex.Message);
                            }

                            // Only a fresh successful connect sends the Connect message; the
                            // username is null when no user is logged in.
                            if (StaticData.Connection.Open)
                            {
                                LogHelper.WriteLine("Connected");
                                var message = new SocketClientMessage
                                {
                                    Type = SocketClientMessageType.Connect,
                                    Username = StaticData.User != null ? StaticData.User.Username : null
                                };
                                SocketService.SendMessage(message);
                            }
                            else
                                Debug.WriteLine("Disconnected!");
                        }
                        else
                            await Task.Delay(3000);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Warning(ex.Message);
                    }
                    finally
                    {
                        // Restarted after a failed attempt too, so reconnecting never stops.
                        socketConnectTimer.Start();
                    }
                });
            };
            socketConnectTimer.Start();
        }

        private static void OnConnected()
        {
        }

        private static void OnReceive(ReceiveContext ctx)
        {
            var json = Encoding.UTF8.GetString(ctx.Payload);
            var responseMessage = JsonConvert.DeserializeObject<SocketServerMessage>(json);
            // Handling runs on a pool thread, so the receive callback returns at once.
            Task.Run(() => SocketDataHelper.SocketDataHandler(responseMessage));
        }

        /// <summary>
        /// One-shot check: after one second it sends a connect request if the connection is open.
        /// It disposes the timer either way, so it fires once.
        /// </summary>
        public static void SetTimerForConnection()
        {
            System.Timers.Timer tmr = new System.Timers.Timer();
            tmr.Interval = 1000;
            tmr.Elapsed += (sender, e) =>
            {
                if (StaticData.Connection.Open)
                {
                    tmr.Stop();
                    SendConnectRequest();
                }
                tmr.Dispose();
            };
            tmr.Start();
        }

        /// <summary>
        /// Sends Connect now. One second later, if the connection has closed, it reconnects and
        /// hands over to SetTimerForConnection, which calls back here once the connection is open.
        /// </summary>
        public static void SendConnectRequest()
        {
            var message = new SocketClientMessage
            {
                Type = SocketClientMessageType.Connect,
                Username = StaticData.User != null ? StaticData.User.Username : null
            };
            SendMessage(message);

            System.Timers.Timer tmr = new System.Timers.Timer();
            tmr.Interval = 1000;
            tmr.Elapsed += async (sender, e) =>
            {
                if (!StaticData.Connection.Open)
                {
                    tmr.Stop();
                    // A failed connect is logged and left to the reconnect timer of InitSocket.
                    try
                    {
                        await StaticData.Connection.ConnectAsync();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Warning(ex.Message);
                    }
                    SetTimerForConnection();
                }
                tmr.Dispose();
            };
            tmr.Start();
        }

        public static void SendMessage(SocketClientMessage sendModel)
        {
            // When the connection is closed the message is dropped without notice, and callers get
            // no signal.
            if (!StaticData.Connection.Open)
                return;

            sendModel.Name = Environment.MachineName;
            sendModel.IpAddress = NetworkHelper.GetLocalIPAddress();
            sendModel.MacAddress = NetworkHelper.GetMacAddress();
            var serializeJson = JsonConvert.SerializeObject(sendModel);
            // The send runs on a pool thread and is not awaited, so this method returns before the
            // bytes go out.
            Task.Run(() =>
            {
                return StaticData.Connection.Send(Encoding.UTF8.GetBytes(serializeJson));
            });
        }

        /// <summary>
        /// Unlike SendMessage there is no Open check here. The send is awaited, so any exception
        /// from SendAsync reaches the caller.
        /// </summary>
        public static async Task SendMessageAsync(SocketClientMessage sendModel)
        {
            sendModel.Name = Environment.MachineName;
            sendModel.IpAddress = NetworkHelper.GetLocalIPAddress();
            sendModel.MacAddress = NetworkHelper.GetMacAddress();
            var serializeJson = JsonConvert.SerializeObject(sendModel);
            await StaticData.Connection.SendAsync(Encoding.UTF8.GetBytes(serializeJson));
        }
    }
}
