// Stand-in for UniTask: tasks that complete inside the frames of the stand-in engine.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
	public enum PlayerLoopTiming { Update }

	/// <summary>Its own awaiter; continuations run at once when the result is set</summary>
	[AsyncMethodBuilder(typeof(UniTaskMethodBuilder<>))]
	public class UniTask<T> : INotifyCompletion
	{
		Action continuation;
		T result;
		Exception error;

		public bool IsCompleted { get; private set; }

		public UniTask<T> GetAwaiter() => this;

		public T GetResult()
		{
			if (error != null)
			{
				ExceptionDispatchInfo.Throw(error);
			}
			return result;
		}

		public void OnCompleted(Action continuation)
		{
			if (IsCompleted)
			{
				continuation();
			}
			else
			{
				this.continuation += continuation;
			}
		}

		internal void Set(T value, Exception exception = null)
		{
			result = value;
			error = exception;
			IsCompleted = true;
			continuation?.Invoke();
		}
	}

	public class UniTask : UniTask<object>
	{
		/// <summary>Checks the predicate once each frame until it holds or the token fires</summary>
		public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing, CancellationToken cancellationToken)
		{
			var task = new UniTask();
			Engine.callbacks.Add(() =>
			{
				if (cancellationToken.IsCancellationRequested)
				{
					task.Set(null, new OperationCanceledException(cancellationToken));
				}
				else if (predicate())
				{
					task.Set(null);
				}
				return !task.IsCompleted;
			});
			return task;
		}

		/// <summary>True where the task was cancelled</summary>
		public UniTask<bool> SuppressCancellationThrow()
		{
			var task = new UniTask<bool>();
			OnCompleted(() =>
			{
				try
				{
					GetResult();
					task.Set(false);
				}
				catch (OperationCanceledException)
				{
					task.Set(true);
				}
				catch (Exception exception)
				{
					task.Set(false, exception);
				}
			});
			return task;
		}
	}

	public struct UniTaskMethodBuilder<T>
	{
		public static UniTaskMethodBuilder<T> Create() => new UniTaskMethodBuilder<T> { Task = new UniTask<T>() };

		public UniTask<T> Task { get; private set; }

		public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

		public void SetStateMachine(IAsyncStateMachine stateMachine) { }

		public void SetResult(T result) => Task.Set(result);

		public void SetException(Exception exception) => Task.Set(default, exception);

		// Each await boxes the state machine as it stands, which then goes on from there
		public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => awaiter.OnCompleted(stateMachine.MoveNext);

		public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => awaiter.OnCompleted(stateMachine.MoveNext);
	}
}
