/*
 * Exposes a COM-creatable object whose Execute raises Run, then Error with the exception's message
 * if a Run handler throws, then Finally. COM clients receive these events through
 * ICommonWrapperEvents, which ComSourceInterfaces names as the source interface. All handlers run
 * synchronously on the thread that calls Execute.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZalroNo.Wrapper
{

	#region Delegates

	[ComVisible(false)]
	public delegate void Run();

	[ComVisible(false)]
	public delegate void Error(string errMessage);

	[ComVisible(false)]
	public delegate void Finally();

	#endregion


	#region Interfaces

	[Guid("291D1E2F-5DEC-47c7-B16E-5A7033A72155")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface ICommonWrapper
	{
		event Run Run;
		event Error Error;
		event Finally Finally;
		void Execute();
	}


	[Guid("E16875A9-B290-48a7-92C6-77E55FF54CF1")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ICommonWrapperEvents
	{
		/// <summary>
		/// COM event sinks are called by these dispatch ids.
		/// </summary>
		[DispId(0x60020001)]
		void Run();
		[DispId(0x60020002)]
		void Error(string errMessage);
		[DispId(0x60020003)]
		void Finally();
	}

	#endregion


	#region Class

	/// <summary>
	/// The ProgId and Guid identify this class to COM clients.
	/// </summary>
	[ProgId("COMCommonWrapper")]
	[Guid("270A8BA3-E2F4-44eb-B2A9-5FD86614563C")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(ICommonWrapperEvents))]
	public class CommonWrapper : ICommonWrapper
	{
		#region Events
		/// <summary>
		/// Backing delegates for the events; the Synchronized accessors lock on this instance while
		/// adding or removing handlers.
		/// </summary>
		private Wrapper.Run _Run;
		private Wrapper.Error _Error;
		private Wrapper.Finally _Finally;

		public event Wrapper.Run Run
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_Run += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_Run -= value;
			}
		}
		public event Wrapper.Error Error
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_Error += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_Error -= value;
			}
		}
		public event Wrapper.Finally Finally
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_Finally += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_Finally -= value;
			}
		}
		#endregion


		#region Constructors

		public CommonWrapper()
		{
		}

		#endregion

		#region Methods

		public void Execute()
		{
			//Start Run-event
			OnRun();
		}

		private void OnRun()
		{
			try
			{
				// With no Run handler attached, nothing throws here, and Execute only raises
				// Finally.
				_Run?.Invoke();
			}
			catch (Exception ex)
			{
				try
				{
					// Exceptions thrown while raising Error are discarded, so Finally is still
					// raised.
					OnError(ex);
				}
				catch { }
			}
			finally
			{
				try
				{
					// Exceptions from Finally handlers are also discarded, so handler failures
					// never reach the caller of Execute.
					OnFinally();
				}
				catch { }
			}
		}

		private void OnError(Exception ex)
		{
			// Only the message text is passed to Error handlers.
			if (ex != null)
				_Error(ex.Message);
		}

		private void OnFinally()
		{
			_Finally();
		}

		#endregion
	}

	#endregion

}
