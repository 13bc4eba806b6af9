/*
 * Declares an empty attribute that is itself tagged with [Marker].
 */
namespace HiddenReasons;

using System;

[Marker]
internal sealed class MarkerAttribute : Attribute {}
