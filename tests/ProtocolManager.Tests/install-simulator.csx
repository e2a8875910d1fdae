// Stores the simulator product (Valvabex.Instruments.Platform ProductFactory.GetPlatformProduct("PortSim"), product "PlatformProduct") and two
// IronPython protocols ("Hello": messages and returns 'hello <name>'; "Loop": a minute of steps, abortable) into the
// Storage Manager, for PAdmin runs until the Ares product install exists. Run from Valvabex.ProtocolManager.Service's bin/Debug with mono's C# shell
// given the service's client endpoints (see README):
//   cp /usr/lib/mono/4.5/csharp.exe /tmp/ && cp Valvabex.ProtocolManager.Service.exe.config /tmp/csharp.exe.config
//   mono /tmp/csharp.exe ../../../tests/ProtocolManager.Tests/install-simulator.csx
LoadAssembly("Valvabex.Generics.dll");
LoadAssembly("Valvabex.Products.dll");
LoadAssembly("Valvabex.Protocols.dll");
LoadAssembly("Valvabex.Instruments.dll");
LoadAssembly("Valvabex.Instruments.Platform.dll");
LoadAssembly("Valvabex.StorageManager.Contracts.dll");
LoadAssembly("Valvabex.StorageManager.Client.dll");
using Valvabex.Products; using Valvabex.Protocols; using Valvabex.StorageManager.Contracts;
var product = ProductFactory.GetPlatformProduct("PortSim");
var hello = ProtocolFactory.GetFromCode("Hello", "says hello to name", "Runtime.Events.Message('hello ' + str(name))\necho = 'hello ' + str(name)\n", ProtocolType.IronPython);
var loop = ProtocolFactory.GetFromCode("Loop", "runs a minute unless aborted", "import time\nfor i in range(600):\n    Runtime.Control.Execute()\n    time.sleep(0.1)\n", ProtocolType.IronPython);
((Protocol)loop).Attributes |= ProtocolAttributes.ProductOffline;
var client = new Valvabex.StorageManager.Client();
client.Store(new StoredItem(product));
client.Store(new StoredItem(hello));
client.Store(new StoredItem(loop));
client.Disconnect();
Console.WriteLine("stored product '{0}' ({1}) and protocols '{2}', '{3}'", product.Name, product.ID, hello.Name, loop.Name);
