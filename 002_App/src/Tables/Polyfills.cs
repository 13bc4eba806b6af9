/*
 * Joins a collection of strings into one command-line string, quoting each argument that is empty
 * or holds whitespace or a quote, and rebuilds it after each removal or clear; also supplies a
 * Random whose calls go to a lazily created per-thread instance.
 */
namespace Tables {
	using System;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Text;

	#region Module Utility

	static partial class Polyfills {
		#region Extend Process

		internal sealed partial class ArgumentCollection : Collection<string> {
			protected override void RemoveItem( int index ) {
				base.RemoveItem( index );
				this.BuildArguments();
			}

			protected override void ClearItems() {
				base.ClearItems();
				this.BuildArguments();
			}

			/// <summary>
			/// The result is written to the owner's Arguments, with one space between arguments.
			/// </summary>
			internal void BuildArguments() {
				var b = new StringBuilder();
				foreach (var a in this) {
					if (b.Length != 0)
						b.Append( ' ' );
					if (a.Length != 0 && !a.Any( c => char.IsWhiteSpace( c ) || c == '"' ))
						b.Append( a );
					else {
						b.Append( '"' );
						var i = 0;
						while (i < a.Length) {
							var c = a[ i++ ];
							if (c == '\\') {
								// j counts this run of backslashes, including the one just read.
								var j = 1;
								while (i < a.Length && a[ i ] == '\\') {
									i++;
									j++;
								}

								// A run at the end is doubled so the closing quote stays
								// unescaped: a trailing \ becomes \\".
								if (i == a.Length)
									b.Append( '\\', j * 2 );
								else if (a[ i ] == '"') {
									// Before a quote, the run is doubled plus one so the quote
									// stays escaped: \" becomes \\\".
									b.Append( '\\', j * 2 + 1 );
									b.Append( '"' );
									i++;
								} else
									b.Append( '\\', j );
							} else if (c == '"') {
								b.Append( '\\' );
								b.Append( '"' );
							} else
								b.Append( c );
						}

						b.Append( '"' );
					}
				}

				owner.Arguments = b.ToString();
			}
		}

		#endregion

		#region Random

		sealed class ThreadSafeRandom : Random {
			/// <summary>
			/// Each thread gets its own instance, created on first use by that thread.
			/// </summary>
			[ThreadStatic]
			static Random random;

			[MethodImpl( MethodImplOptions.NoInlining )]
			static Random CreateRandom() => random = new Random();

			static Random Current => random ?? CreateRandom();

			public override int Next() => Current.Next();

			public override int Next( int maxValue ) => Current.Next( maxValue );

			public override int Next( int minValue, int maxValue ) => Current.Next( minValue, maxValue );

			public override void NextBytes( byte[] buffer ) => Current.NextBytes( buffer );

			public override double NextDouble() => Current.NextDouble();

			/// <summary>
			/// Every public method delegates to Current, so base sampling is never reached through
			/// them.
			/// </summary>
			protected override double Sample() => throw new NotSupportedException();
		}

		#endregion
	}

	#endregion
}
