/*
 * Helpers over the D-Bus binding. RegisterWithHandle registers an object and returns a
 * DBusRegistration whose Dispose unregisters that path. GetChildNodes lists the child object paths
 * under a parent by parsing the parent's introspection XML.
 */
using System;
using DBus;
using System.Reactive.Disposables;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using org.freedesktop.DBus;

namespace Telmeria.Sysatia.Sync.Linux.CLI
{
	public static class DBusExtensions
	{
		public static DBusRegistration RegisterWithHandle(this Bus bus, ObjectPath path, object obj)
		{
			bus.Register(path, obj);
			return new DBusRegistration(bus, path);
		}

		public static IEnumerable<string> GetChildNodes(this Bus bus, string busName, ObjectPath parentPath)
		{
			var introspect = bus.GetObject<Introspectable>(busName, parentPath);
			var doc = XDocument.Parse(introspect.Introspect());
    		// Nodes without a name attribute are skipped, and each name is joined to the parent,
    		// e.g. child "a" under "/x" gives "/x/a".
    		return doc.Descendants(XName.Get("node"))
    			.Select(n => n.Attribute(XName.Get("name")))
    			.Where(a => a != null)
    			.Select(a => parentPath + "/" + a.Value);
		}

	}

	public class DBusRegistration : IDisposable
	{
		public readonly Bus Bus;

		public readonly ObjectPath Path;

		bool _disposed;

		public DBusRegistration(Bus bus, ObjectPath path)
		{
			this.Bus = bus;
			this.Path = path;
			_disposed = false;
		}

		#region IDisposable implementation

		public void Dispose()
		{
			// The flag makes Dispose idempotent: the path is unregistered at most once.
			if (!_disposed)
			{
				Bus.Unregister(Path);
				_disposed = true;
			}
		}

		#endregion

	}
}
