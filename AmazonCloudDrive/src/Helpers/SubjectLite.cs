using System;
using System.Collections.Immutable;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// A light subject: hands each value to the observers subscribed at that moment, and
	/// tells how many there are, so a publisher can skip work nobody watches.
	/// </summary>
	public class SubjectLite<T> : IObservable<T>, IObserver<T>
	{
		private ImmutableList<IObserver<T>> _observers = ImmutableList<IObserver<T>>.Empty;

		public int Subscribers => _observers.Count;

		public IDisposable Subscribe(IObserver<T> observer)
		{
			if (observer == null)
				throw new ArgumentNullException(nameof(observer));

			ImmutableInterlocked.Update(ref _observers, list => list.Add(observer));
			return new Unsubscriber(this, observer);
		}

		public void OnNext(T value)
		{
			foreach (var observer in _observers)
				observer.OnNext(value);
		}

		public void OnError(Exception error)
		{
			foreach (var observer in _observers)
				observer.OnError(error);
		}

		public void OnCompleted()
		{
			foreach (var observer in _observers)
				observer.OnCompleted();
		}

		private sealed class Unsubscriber : IDisposable
		{
			private readonly SubjectLite<T> _subject;
			private readonly IObserver<T> _observer;

			public Unsubscriber(SubjectLite<T> subject, IObserver<T> observer)
			{
				_subject = subject;
				_observer = observer;
			}

			public void Dispose()
			{
				ImmutableInterlocked.Update(ref _subject._observers, list => list.Remove(_observer));
			}
		}
	}
}
