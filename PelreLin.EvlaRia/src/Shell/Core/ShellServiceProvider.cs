/*
 * A lazily created single registry that maps each service type to one instance. A type can be
 * registered only once. A lookup first tries the exact type, then the first registered key that
 * can be assigned to the requested type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelreLin.EvlaRia.Shell.Core
{
	internal class ShellServiceProvider : IServiceProvider
	{
		private static ShellServiceProvider instance;
		private readonly Dictionary<Type,object> services = new Dictionary<Type, object>();

		private ShellServiceProvider()
		{
				
		}

		public static ShellServiceProvider Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new ShellServiceProvider();
				}
				return instance;
			}
		}

		/// <summary>
		/// The key is the compile-time type T, not the runtime type of the service. Registering the
		/// same T again throws.
		/// </summary>
		public void AddService<T>(T service) where T:class
		{
			Type type = typeof(T);
			if (services.ContainsKey(type))
			{
				throw new Exception("Service already existed.");
			}
			services.Add(type, service);
		}

		public T GetService<T>() where T:class
		{
			return GetService(typeof(T)) as T;
		}

		public object GetService(Type serviceType)
		{
			if (services.ContainsKey(serviceType))
			{
				return services[serviceType];
			}

			// For example, asking for IInstallContext finds a service that was registered under
			// InstallContext4 if no exact key exists. When several keys match, the first one found
			// in the dictionary wins.
			Type type = this.services.Keys.FirstOrDefault(i => serviceType.IsAssignableFrom(i));
			if (type != null)
			{
				return services[type];
			}
			return null;
		}
	}
}
