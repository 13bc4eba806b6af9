/*
 * Generic callbacks that take a span or a read-only span plus one argument.
 */
using System;

namespace AccessPolicy;

internal delegate void SpanAction<T, in TArg>(Span<T> span, TArg arg);

internal delegate void ReadOnlySpanAction<T, in TArg>(ReadOnlySpan<T> span, TArg arg);
