/*
 * Supplies fixed product and protocol descriptions for the other test doubles. Each getter builds
 * a new object on every read, so a caller can change what it gets without affecting later reads.
 */
using System;
using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.Scripting;

namespace TestFixture
{
	public static class Dummy
	{
		public static Valvabex.Products.IProduct Product
		{
			get
			{
				Product _product = new Product();
				_product.Name = "DummyProduct";
				_product.ClassID = new Guid("09183C1C-53CA-4782-B787-C7EA7BDEE603");
				_product.ID = new Guid("F28F0227-63B3-4710-9D05-5B21EA0940FD");
				// The product carries one runtime property, PortName, added when the object is
				// built.
				_product.RuntimeProperties.Add(new Parameter() { Name = "PortName", Value = "NULL" });
				return _product;
			}
		}
		public static Valvabex.Protocols.Protocol Protocol
		{
			get
			{
				Protocol _protocol = new Protocol();
				_protocol.ID = new Guid("B11BCB9D-CFB9-4E97-A2E0-2349D4CFBD7F");
				_protocol.Name = "DummyProtocol";
				_protocol.DisplayName = "A Dummy Protocol";
				_protocol.Attributes = ProtocolAttributes.Private | ProtocolAttributes.Role;
				return _protocol;
			}
		}
	}
}
