/*
 * Times a named span with a native timer and can print the elapsed milliseconds to the console.
 * The constructor copies the name into native memory and builds the timer. End or Dispose then
 * prints when printing was requested, finishes and deletes the timer, and frees the name copy.
 * Both set their pointers to null afterwards, so after End a later Dispose skips the timer steps.
 */
using System;
using System.Runtime.InteropServices;

using FW;
using FW_GPU_NET;

namespace FW_GPU_NET
{
	public unsafe class NetTimer : IDisposable
	{
		private Timer* m_pTimer;
		private sbyte* m_name;
		private string m_orgName;
		private bool m_bPrint;
		private bool disposed;
		public NetTimer(string name, bool print_erg)
		{

			disposed = false;
			// The temporary ANSI copy lives only for the constructor. _strdup makes the lasting
			// copy that is passed to the timer and later released with free.
			ScopedHGlobal ansiName = new ScopedHGlobal(Marshal.StringToHGlobalAnsi(name));
			try
			{
				m_name = FW.Module1._strdup(ansiName.c_str());
				Timer* pMem = (Timer*)global::FW.Module1.@new(8);
				bool timerCreated = false;
				try
				{
					if (pMem != null)
						m_pTimer = Module1.ConstructTimer(pMem, m_name, false);
					else
						m_pTimer = null;
					timerCreated = true;
				}
				finally
				{
					// If constructing the timer throws, the raw eight-byte allocation is released
					// here. On success, m_pTimer takes ownership of it.
					if (!timerCreated)
						Module1.delete(pMem);
				}
				m_bPrint = print_erg;
				m_orgName = name;
			}
			finally
			{
				ansiName.Dispose();
			}
		}

		public void WriteOut()
		{
			if (m_bPrint)
			{
				uint milliseconds = Module1.read(m_pTimer);
				Console.WriteLine("### TIMER ### " + m_orgName + " took " + milliseconds + " milliseconds");
			}
		}

		~NetTimer()
		{
			Dispose(true);
		}

		void privateDispose()
		{
			privateDisposePhase2();
			disposed = true;
		}

		private void privateDisposePhase2()
		{
			if (m_pTimer != null)
			{
				WriteOut();
				Timer* p = m_pTimer;
				if (p != null)
				{
					Module1.finish(p);
					Module1.delete(p);
				}
				m_pTimer = null;
			}

			if (m_name != null)
				FW_GPU_NET.Module1.free(m_name);
			m_name = null;

		}

		public void End()
		{
			WriteOut();
			Timer* p = m_pTimer;
			if (p != null)
			{
				Module1.finish(p);
				Module1.delete(p);
			}

			m_pTimer = null;

			if (m_name != null)
				FW_GPU_NET.Module1.free(m_name);

			m_name = null;
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing == true)
			{

				privateDisposePhase2();
				disposed = true;
			}
			else
			{
				privateDisposePhase2();
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	};
}
