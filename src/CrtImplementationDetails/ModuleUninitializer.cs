/*
 * Runs registered cleanup callbacks when the application domain unloads or the process exits. The
 * static constructor creates one instance, which subscribes a single method to both events;
 * AddHandler pushes callbacks onto that instance's stack under a shared lock, and the unload
 * method snapshots the stack and calls each entry.
 */
using System;
using System.Collections;
using System.Security;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Runtime.Remoting;
using System.Runtime.Versioning;

namespace CrtImplementationDetails
{
	[Serializable()]
	internal class OpenMPWithMultipleAppdomainsException : Exception
	{
		//Constructors
		protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context){}

		public OpenMPWithMultipleAppdomainsException() { }
	}

	internal class ModuleUninitializer : System.Collections.Stack
	{
		[SecuritySafeCritical]
		internal void AddHandler(System.EventHandler handler)
		{
			// Prepares the delegate's code now, at registration, rather than when unloading.
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
			lock (ModuleUninitializer.@lock)
			{
				base.Push(handler);
			}
		}

		private static object @lock;

		internal static ModuleUninitializer _ModuleUninitializer;

		[SecurityCritical]
		static ModuleUninitializer()
		{
			// The lock is created before the instance, so it is never null when AddHandler runs.
			ModuleUninitializer.@lock = new object();
			ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			System.EventHandler handler = new System.EventHandler(SingletonDomainUnload);
			System.AppDomain.CurrentDomain.DomainUnload += handler;
			// The handler is attached to both events, so it runs once for each event that is
			// raised.
			System.AppDomain.CurrentDomain.ProcessExit += handler;
		}

		[SecurityCritical]
		[PrePrepareMethod]
		private void SingletonDomainUnload(object source, System.EventArgs arguments)
		{
			// Each handler is called in turn, from a copy taken under the lock. An exception from
			// one handler stops the remaining ones, but the finally block still disposes the
			// enumerator.
			object[] handlers;
			lock (ModuleUninitializer.@lock)
			{
				// Stack.ToArray returns items in pop order, so the newest handler runs first, and
				// handlers added during the calls are not seen.
				handlers = base.ToArray();
			}
			System.Collections.IEnumerator enumerator = handlers.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					((System.EventHandler)enumerator.Current)(source, arguments);
				}
			}
			finally
			{
				System.IDisposable disposable = enumerator as System.IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

	}
}
