// Stand-in for the SIMPL+ runtime that hosts a user module: the signal, parameter and string types the
// module uses, and the small host side (find a signal by its SIMPL+ name, change an input, see each
// output change) that the example host and the tests drive it with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading;
using Crestron.SimplSharp;

namespace Crestron.Logos.SplusObjects
{
	public enum CrestronStringEncoding
	{
		eEncodingASCII
	}

	public class SplusExecutionContext
	{
		public int SourceCodeLine;
	}

	public class SignalEventArgs : EventArgs
	{
	}

	public class SplusObject
	{
		protected Dictionary<uint, DigitalInput> m_DigitalInputList = new Dictionary<uint, DigitalInput>();
		protected Dictionary<uint, DigitalOutput> m_DigitalOutputList = new Dictionary<uint, DigitalOutput>();
		protected Dictionary<uint, StringInput> m_StringInputList = new Dictionary<uint, StringInput>();
		protected Dictionary<uint, StringOutput> m_StringOutputList = new Dictionary<uint, StringOutput>();
		protected Dictionary<uint, object> m_ParameterList = new Dictionary<uint, object>();
		protected object NVRAM;

		private Dictionary<string, object> signalsByName;
		private readonly Dictionary<object, string> namesBySignal = new Dictionary<object, string>();

		/// <summary>Host side: raised with the SIMPL+ name and the new value of each output that changes.</summary>
		public event Action<string, string> OutputChanged;

		public SplusObject(string InstanceName, string ReferenceID, CrestronStringEncoding nEncodingType) { }

		public virtual object FunctionMain(object __obj__) { return __obj__; }
		public virtual void LogosSplusInitialize() { }
		public virtual void LogosSimplSharpInitialize() { }

		protected SplusExecutionContext SplusThreadStartCode(SignalEventArgs args) { return new SplusExecutionContext(); }
		protected SplusExecutionContext SplusSimplSharpDelegateThreadStartCode() { return new SplusExecutionContext(); }
		protected SplusExecutionContext SplusFunctionMainStartCode() { return new SplusExecutionContext(); }

		protected void ObjectCatchHandler(Exception e) { CrestronConsole.PrintLine("Module exception: {0}", e); }
		protected void ObjectFinallyHandler(SignalEventArgs args) { }
		protected void ObjectFinallyHandler() { }

		/// <summary>
		/// Host side: the signal or parameter of that SIMPL+ name ("TEXTENTRY$", "APPNAME[3]"), or null.
		/// Names come from the module's fields, "__DOLLAR__" read as "$".
		/// </summary>
		public object Signal(string name)
		{
			object signal;
			return Signals().TryGetValue(name, out signal) ? signal : null;
		}

		internal void Report(object signal, string value)
		{
			string name;
			Signals();
			Action<string, string> handler = OutputChanged;
			if (handler != null && namesBySignal.TryGetValue(signal, out name))
				handler(name, value);
		}

		private Dictionary<string, object> Signals()
		{
			lock (namesBySignal)
			{
				if (signalsByName != null)
					return signalsByName;
				signalsByName = new Dictionary<string, object>();
				foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
				{
					object value = field.GetValue(this);
					if (value == null || field.FieldType.Namespace != typeof(SplusObject).Namespace)
						continue;
					string name = field.Name.Replace("__DOLLAR__", "$");
					if (value is IEnumerable)
					{
						int index = 1;
						foreach (object item in (IEnumerable)value)
							Name(item, name + "[" + index++ + "]");
					}
					else
						Name(value, name);
				}
				return signalsByName;
			}
		}

		private void Name(object signal, string name)
		{
			signalsByName[name] = signal;
			namesBySignal[signal] = name;
		}
	}

	/// <summary>A handler the runtime runs, on a thread of its own, when its input changes.</summary>
	public class InputChangeHandlerWrapper
	{
		private readonly Func<object, object> handler;

		public InputChangeHandlerWrapper(Func<object, object> handler, bool threaded)
		{
			this.handler = handler;
		}

		internal static void RunAll(List<InputChangeHandlerWrapper> handlers)
		{
			foreach (InputChangeHandlerWrapper wrapper in handlers)
			{
				InputChangeHandlerWrapper current = wrapper;
				new Thread(() => current.handler(new SignalEventArgs())) { IsBackground = true }.Start();
			}
		}
	}

	public class DigitalInput
	{
		public List<InputChangeHandlerWrapper> OnDigitalPush = new List<InputChangeHandlerWrapper>();
		public List<InputChangeHandlerWrapper> OnDigitalRelease = new List<InputChangeHandlerWrapper>();

		public DigitalInput(uint join, SplusObject owner) { }

		public ushort Value { get; private set; }

		/// <summary>Host side: drives the input high (push) or low (release).</summary>
		public void Change(bool high)
		{
			if (high == (Value == 1))
				return;
			Value = (ushort)(high ? 1 : 0);
			InputChangeHandlerWrapper.RunAll(high ? OnDigitalPush : OnDigitalRelease);
		}
	}

	public class DigitalOutput
	{
		private readonly SplusObject owner;
		private ushort value;
		private bool set;

		public DigitalOutput(uint join, SplusObject owner) { this.owner = owner; }

		public ushort Value
		{
			get { return value; }
			set
			{
				bool changed = !set || this.value != value;
				this.value = value;
				set = true;
				if (changed)
					owner.Report(this, value.ToString());
			}
		}
	}

	public class CrestronString
	{
		private readonly int capacity;
		private string value = "";

		public CrestronString(CrestronStringEncoding encoding, int capacity, SplusObject owner) { this.capacity = capacity; }

		public void UpdateValue(string text)
		{
			value = text.Length > capacity ? text.Substring(0, capacity) : text;
		}

		public override string ToString() { return value; }
	}

	public class StringInput
	{
		public List<InputChangeHandlerWrapper> OnSerialChange = new List<InputChangeHandlerWrapper>();
		private readonly CrestronString value;

		public StringInput(uint join, int capacity, SplusObject owner)
		{
			value = new CrestronString(CrestronStringEncoding.eEncodingASCII, capacity, owner);
		}

		public string ToSimplSharpString() { return value.ToString(); }

		/// <summary>Host side: sets the serial input, which keeps at most its capacity.</summary>
		public void Change(string text)
		{
			value.UpdateValue(text);
			InputChangeHandlerWrapper.RunAll(OnSerialChange);
		}
	}

	public class StringOutput
	{
		private readonly SplusObject owner;

		public StringOutput(uint join, SplusObject owner) { this.owner = owner; }

		public string Value { get; private set; } = "";

		public void UpdateValue(string text)
		{
			Value = text;
			owner.Report(this, text);
		}

		public void UpdateValue(CrestronString text) { UpdateValue(text.ToString()); }
	}

	/// <summary>A 1-based array of signals.</summary>
	public class InOutArray<T> : IEnumerable
	{
		private readonly T[] items;

		public InOutArray(int size, SplusObject owner) { items = new T[size]; }

		public T this[uint index]
		{
			get { return items[index - 1]; }
			set { items[index - 1] = value; }
		}

		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
	}

	public class UShortParameter
	{
		public UShortParameter(uint join, SplusObject owner) { }

		/// <summary>Set by the host before FunctionMain.</summary>
		public ushort Value { get; set; }
	}

	public class StringParameter
	{
		public StringParameter(uint join, SplusObject owner) { }

		/// <summary>Set by the host before FunctionMain.</summary>
		public string Value { get; set; } = "";

		public string ToSimplSharpString() { return Value; }
	}

	public class SocketInfo
	{
		public SocketInfo(int count, SplusObject owner) { }

		public string ResolveHostName(string host)
		{
			return Dns.GetHostAddresses(host)[0].ToString();
		}
	}

	public static class InitialParametersClass
	{
		public static Func<string, string> ResolveHostName;
	}

	public class SplusStructureBase
	{
		public SplusStructureBase(SplusObject caller) { }

		public void PopulateCustomAttributeList(bool value) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class SplusStructAttribute : Attribute
	{
		public SplusStructAttribute(int id, bool isNvram, bool isGlobal) { }
	}
}
