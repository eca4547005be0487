/*
 * Stand-in for the EasyPipes library (RPC over a named pipe), which no package registry serves:
 * only the members that the agent and the device-service stand-in call. Each call connects to the
 * pipe, sends the interface name, the method name and the arguments as one JSON line, and reads
 * back one JSON line with the result or the error.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;

namespace EasyPipes
{
    public class Server
    {
        private readonly string pipeName;
        private readonly Dictionary<string, KeyValuePair<Type, object>> services = new Dictionary<string, KeyValuePair<Type, object>>();
        private NamedPipeServerStream pipe;
        private volatile bool running;

        public Server(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public void RegisterService<T>(T implementation)
        {
            services[typeof(T).Name] = new KeyValuePair<Type, object>(typeof(T), implementation);
        }

        public void Start()
        {
            running = true;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            running = false;
            pipe?.Dispose();
        }

        // Each connection is answered on a thread of its own, so that the next pipe instance
        // already listens while the last one replies.
        private void Serve()
        {
            while (running)
            {
                try
                {
                    pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                    pipe.WaitForConnection();
                    NamedPipeServerStream connection = pipe;
                    ThreadPool.QueueUserWorkItem(state => Answer(connection));
                }
                catch (Exception ex)
                {
                    if (running)
                    {
                        Console.WriteLine("Pipe " + pipeName + ": " + ex.Message);
                    }
                }
            }
        }

        private void Answer(NamedPipeServerStream connection)
        {
            using (connection)
            {
                try
                {
                    string request = new StreamReader(connection).ReadLine();
                    var writer = new StreamWriter(connection);
                    writer.WriteLine(Invoke(JObject.Parse(request)).ToString(Formatting.None));
                    writer.Flush();
                }
                catch (IOException ex)
                {
                    Console.WriteLine("Pipe " + pipeName + ": " + ex.Message);
                }
            }
        }

        private JObject Invoke(JObject request)
        {
            try
            {
                var service = services[(string)request["service"]];
                MethodInfo method = service.Key.GetMethod((string)request["method"]);
                object[] args = method.GetParameters().Select((p, i) => request["args"][i].ToObject(p.ParameterType)).ToArray();
                object result = method.Invoke(service.Value, args);
                return new JObject { ["result"] = result == null ? JValue.CreateNull() : JToken.FromObject(result) };
            }
            catch (Exception ex)
            {
                return new JObject { ["error"] = (ex.InnerException ?? ex).Message };
            }
        }
    }

    public class Client
    {
        private const int ConnectTimeout = 1000;
        private readonly string pipeName;

        public Client(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public T GetServiceProxy<T>()
        {
            return (T)new Proxy(typeof(T), pipeName).GetTransparentProxy();
        }

        private class Proxy : RealProxy
        {
            private readonly Type type;
            private readonly string pipeName;

            public Proxy(Type type, string pipeName) : base(type)
            {
                this.type = type;
                this.pipeName = pipeName;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                try
                {
                    using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
                    {
                        pipe.Connect(ConnectTimeout);
                        var writer = new StreamWriter(pipe);
                        writer.WriteLine(new JObject
                        {
                            ["service"] = type.Name,
                            ["method"] = call.MethodName,
                            ["args"] = JArray.FromObject(call.InArgs)
                        }.ToString(Formatting.None));
                        writer.Flush();
                        string line = new StreamReader(pipe).ReadLine() ?? throw new IOException("The pipe closed without a reply.");
                        JObject reply = JObject.Parse(line);
                        if (reply["error"] != null)
                        {
                            throw new InvalidOperationException((string)reply["error"]);
                        }
                        Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
                        object result = returnType == typeof(void) ? null : reply["result"].ToObject(returnType);
                        return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                    }
                }
                catch (Exception ex)
                {
                    return new ReturnMessage(ex, call);
                }
            }
        }
    }
}
