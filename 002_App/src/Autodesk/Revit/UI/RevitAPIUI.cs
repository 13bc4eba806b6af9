using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.UI.ViewModels.Hub;
using Model;

namespace Autodesk.Revit.UI
{
	/// <summary>
	/// A panel added to the ribbon containing items such as push buttons
	/// </summary>
	public interface IRibbonStackPanel
	{
		PushButton AddPushButton<TCommand>(string buttonText) where TCommand : IExternalCommand, new();
		PulldownButton AddPullDownButton(string buttonText);
		PulldownButton AddPullDownButton(string buttonText, string internalName);
		SplitButton AddSplitButton(string buttonText);
		SplitButton AddSplitButton(string buttonText, string internalName);
		ComboBox AddComboBox();
		ComboBox AddComboBox(string internalName);
		TextBox AddTextBox();
		TextBox AddTextBox(string internalName);
		void AddLabel(string labelText);
	}
}
namespace ServiceRegistration
{
	[Flags]
	public enum ScopeTarget
	{
		Default = 1,
		Itself = 1,
		Members = 2,
		WithInheritors = 4,
		WithMembers = 3,
	}

	[Flags]
	public enum UsageKind
	{
		Default = 7,
		Access = 1,
		Assign = 2,
		InstantiatedWithFixedConstructorSignature = 4,
		InstantiatedNoFixedConstructorSignature = 8
	}
}
namespace CommunityToolkit.Mvvm.Collections
{
	/// <summary>
	/// An interface extending <see cref="INotifyCollectionChanged"/> and <see cref="INotifyPropertyChanged"/> with the base members exposed by <see cref="ObservableGroup{TKey,TElement}"/>.
	/// </summary>
	public interface IReadOnlyObservableGroup : INotifyCollectionChanged, INotifyPropertyChanged, IEnumerable
	{
		/// <summary>
		/// Gets the key of the current group.
		/// </summary>
		object Key { get; }

		/// <summary>
		/// Gets the number of elements in the current group.
		/// </summary>
		int Count { get; }

		/// <summary>
		/// Gets the element at the specified index in the read-only list.
		/// </summary>
		object this[int index] { get; }
	}

	/// <summary>
	/// An interface extending <see cref="IReadOnlyObservableGroup"/> and typing the <see cref="IReadOnlyObservableGroup.Key"/> property.
	/// </summary>
	/// <typeparam name="TKey">The type of keys in the current grouping collection.</typeparam>
	public interface IReadOnlyObservableGroup<out TKey> : IReadOnlyObservableGroup
	{
		/// <summary>
		/// Gets the key of the current group.
		/// </summary>
		new TKey Key { get; }
	}
	/// <summary>
	/// An interface representing a grouping of items, that is also a read-only observable collection.
	/// </summary>
	/// <typeparam name="TKey">The type of keys in the current collection.</typeparam>
	/// <typeparam name="TElement">The type of elements in the current collection.</typeparam>
	public interface IReadOnlyObservableGroup<out TKey, out TElement> : IReadOnlyObservableGroup<TKey>, IReadOnlyList<TElement>, IGrouping<TKey, TElement>
	{
		/// <summary>
		/// Gets the element at the specified index in the read-only list.
		/// </summary>
		new TElement this[int index] { get; }
	}
}
namespace Formats
{
	[Flags]
	[global::App.Updates.B]
	[System.CodeDom.Compiler.GeneratedCode("JetBrains.Annotations", "42.42.42.42")]
	internal enum AccessRights
	{
		None = 0,
		Read = 1,
		ModifyExistingContent = 2,
		UpdatedContent = 2 | 4
	}
	[global::App.Updates.B]
	[System.CodeDom.Compiler.GeneratedCode("JetBrains.Annotations", "42.42.42.42")]
	internal enum WebFormat
	{
		CSS,
		HTML,
		JAVASCRIPT,
		JSON,
		XML
	}

	[global::App.Updates.B]
	[System.CodeDom.Compiler.GeneratedCode("JetBrains.Annotations", "42.42.42.42")]
	internal enum ReferenceScope
	{
		Inner,
		Outer
	}
	[global::App.Updates.B]
	[System.CodeDom.Compiler.GeneratedCode("JetBrains.Annotations", "42.42.42.42")]
	internal enum NullCheckOutcome
	{
		IS_TRUE,
		IS_FALSE,
		IS_NULL,
		IS_NOT_NULL
	}
}
namespace Metadata
{
	[global::App.Updates.B]
	[System.CodeDom.Compiler.GeneratedCode("JetBrains.Annotations", "42.42.42.42")]
	internal enum NullCheckKind
	{
		IS_TRUE,
		IS_FALSE,
		IS_NULL,
		IS_NOT_NULL
	}
	[global::App.Updates.B]
	[System.CodeDom.Compiler.GeneratedCode("JetBrains.Annotations", "42.42.42.42")]
	internal enum MemberScope
	{
		Inner,
		Outer
	}
	[global::App.Updates.B]
	[System.CodeDom.Compiler.GeneratedCode("JetBrains.Annotations", "42.42.42.42")]
	internal enum ContentFormat
	{
		CSS,
		HTML,
		JAVASCRIPT,
		JSON,
		XML
	}
	[Flags]
	[global::App.Updates.B]
	[System.CodeDom.Compiler.GeneratedCode("JetBrains.Annotations", "42.42.42.42")]
	internal enum ContentAccess
	{
		None = 0,
		Read = 1,
		ModifyExistingContent = 2,
		UpdatedContent = 2 | 4
	}
}
namespace CommunityToolkit.Mvvm.Input
{
	/// <summary>
	/// A set of flags indicating the execution mode for an asynchronous relay command.
	/// </summary>
	[Flags]
	public enum AsyncRelayCommandOptions
	{
		/// <summary>
		/// No option is set.
		/// </summary>
		None = 0,

		/// <summary>
		/// Allows the command to be executed concurrently while it is already running.
		/// </summary>
		AllowConcurrentExecutions = 1,

		/// <summary>
		/// Flows exceptions into <see cref="TaskScheduler.UnobservedTaskException"/>.
		/// </summary>
		FlowExceptionsToTaskScheduler = 2
	}

	/// <summary>
	/// An interface expanding <see cref="IRelayCommand"/> to support asynchronous operations.
	/// </summary>
	public interface IAsyncRelayCommand : IRelayCommand, ICommand, INotifyPropertyChanged
	{
		/// <summary>
		/// Gets the last scheduled <see cref="Task"/>.
		/// </summary>
		Task ExecutionTask { get; }

		/// <summary>
		/// Gets a value indicating whether running operations for this command can be canceled.
		/// </summary>
		bool CanBeCanceled { get; }

		/// <summary>
		/// Gets a value indicating whether cancellation has been requested.
		/// </summary>
		bool IsCancellationRequested { get; }

		/// <summary>
		/// Gets a value indicating whether an asynchronous operation is currently being executed.
		/// </summary>
		bool IsRunning { get; }

		/// <summary>
		/// Executes the command as an asynchronous operation.
		/// </summary>
		Task ExecuteAsync(object? parameter);

		/// <summary>
		/// Cancels the pending asynchronous operation, if any.
		/// </summary>
		void Cancel();
	}

	/// <summary>
	/// An interface expanding <see cref="IAsyncRelayCommand"/>, providing a fixed argument type.
	/// </summary>
	/// <typeparam name="T">The type of parameter being passed as input to the callbacks.</typeparam>
	public interface IAsyncRelayCommand<in T> : IAsyncRelayCommand, IRelayCommand<T>
	{
		/// <summary>
		/// Executes the command as an asynchronous operation.
		/// </summary>
		/// <param name="parameter">The input parameter.</param>
		Task ExecuteAsync(T? parameter);
	}

	/// <summary>
	/// An interface for a basic command.
	/// </summary>
	public interface IRelayCommand : ICommand
	{
		/// <summary>
		/// Notifies that the <see cref="ICommand.CanExecute"/> property has changed.
		/// </summary>
		void NotifyCanExecuteChanged();
	}

	/// <summary>
	/// An interface expanding <see cref="IRelayCommand"/>, providing a fixed argument type.
	/// </summary>
	/// <typeparam name="T">The type of parameter being passed as input to the callbacks.</typeparam>
	public interface IRelayCommand<in T> : IRelayCommand
	{
		/// <summary>
		/// Determines whether this <see cref="ICommand"/> can execute in its current state.
		/// </summary>
		/// <param name="parameter">Data used by the command.</param>
		/// <returns>Whether this <see cref="ICommand"/> can currently execute.</returns>
		bool CanExecute(T parameter);

		/// <summary>
		/// Invokes the command.
		/// </summary>
		/// <param name="parameter">Data used by the command.</param>
		void Execute(T parameter);
	}
}
namespace CommunityToolkit.Mvvm.Input.Internals
{
	/// <summary>
	/// An interface for commands that report whether they support cancellation.
	/// </summary>
	internal interface ICancellationAwareCommand
	{
		/// <summary>
		/// Gets a value indicating whether cancellation is supported.
		/// </summary>
		bool IsCancellationSupported { get; }
	}
}
namespace CommunityToolkit.Mvvm.Messaging
{
	/// <summary>
	/// An interface for a type acting as an object messenger.
	/// </summary>
	public interface IMessenger
	{
		/// <summary>
		/// Checks whether or not a given recipient has already been registered for a given pair of message and token.
		/// </summary>
		/// <typeparam name="TMessage">The type of message to receive.</typeparam>
		/// <typeparam name="TToken">The type of token to use to pick the messages to receive.</typeparam>
		/// <param name="recipient">The recipient to check the registration for.</param>
		/// <param name="token">The token to use to identify which messages to receive.</param>
		/// <returns><see langword="true"/> if the recipient was already registered for the input channel, <see langword="false"/> otherwise.</returns>
		bool IsRegistered<TMessage, TToken>(object recipient, TToken token)
			where TMessage : class
			where TToken : notnull, IEquatable<TToken>;

		/// <summary>
		/// Registers a recipient for a given type of message.
		/// </summary>
		/// <typeparam name="TRecipient">The type of recipient for the message.</typeparam>
		/// <typeparam name="TMessage">The type of message to receive.</typeparam>
		/// <typeparam name="TToken">The type of token to use to pick the messages to receive.</typeparam>
		/// <param name="recipient">The recipient that will receive the messages.</param>
		/// <param name="token">A token used to determine the receiving channel to use.</param>
		/// <param name="handler">The message handler to use to receive messages.</param>
		void Register<TRecipient, TMessage, TToken>(TRecipient recipient, TToken token, MessageHandler<TRecipient, TMessage> handler)
			where TRecipient : class
			where TMessage : class
			where TToken : notnull, IEquatable<TToken>;

		/// <summary>
		/// Unregisters a recipient from all registered messages.
		/// </summary>
		/// <param name="recipient">The recipient to unregister.</param>
		void UnregisterAll(object recipient);

		/// <summary>
		/// Unregisters a recipient from all registered messages with a specific token.
		/// </summary>
		/// <typeparam name="TToken">The type of token to use to pick the messages to receive.</typeparam>
		/// <param name="recipient">The recipient to unregister.</param>
		/// <param name="token">The token corresponding to the group of messages to stop receiving.</param>
		void UnregisterAll<TToken>(object recipient, TToken token)
			where TToken : notnull, IEquatable<TToken>;

		/// <summary>
		/// Unregisters a recipient from messages of a given type and token, if present.
		/// </summary>
		/// <typeparam name="TMessage">The type of message to stop receiving.</typeparam>
		/// <typeparam name="TToken">The type of token to use to pick the messages to receive.</typeparam>
		/// <param name="recipient">The recipient to unregister.</param>
		/// <param name="token">The token to use to identify which messages to receive.</param>
		void Unregister<TMessage, TToken>(object recipient, TToken token)
			where TMessage : class
			where TToken : notnull, IEquatable<TToken>;

		/// <summary>
		/// Sends a message to registered recipients with a matching message type and token.
		/// </summary>
		/// <typeparam name="TMessage">The type of message being sent.</typeparam>
		/// <typeparam name="TToken">The type of token to use to pick the messages to receive.</typeparam>
		/// <param name="message">The message to send.</param>
		/// <param name="token">The token indicating what channel to use.</param>
		/// <returns>The input <typeparamref name="TMessage"/> instance that was sent.</returns>
		TMessage Send<TMessage, TToken>(TMessage message, TToken token)
			where TMessage : class
			where TToken : notnull, IEquatable<TToken>;

		/// <summary>
		/// Performs a cleanup to release cached resources no longer in use.
		/// </summary>
		void Cleanup();

		/// <summary>
		/// Resets the messenger and removes all registered recipients.
		/// </summary>
		void Reset();
	}

	/// <summary>
	/// An interface for a type that receives messages of a specific type.
	/// </summary>
	/// <typeparam name="TMessage">The type of message being received.</typeparam>
	public interface IRecipient<in TMessage>
		where TMessage : class
	{
		/// <summary>
		/// Receives a message of a specific type.
		/// </summary>
		/// <param name="message">The received message.</param>
		void Receive(TMessage message);
	}
}
namespace CommunityToolkit.Mvvm.Messaging
{
	/// <summary>
	/// A generic delegate used to handle messages of a specific type.
	/// </summary>
	/// <typeparam name="TRecipient">The type of recipient for the incoming messages.</typeparam>
	/// <typeparam name="TMessage">The type of message to handle.</typeparam>
	/// <param name="recipient">The recipient that will receive the input message.</param>
	/// <param name="message">The input message to handle.</param>
	public delegate void MessageHandler<in TRecipient, in TMessage>(TRecipient recipient, TMessage message)
		where TRecipient : class
		where TMessage : class;
}
