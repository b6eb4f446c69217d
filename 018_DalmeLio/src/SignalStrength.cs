/*
 * Three signal levels in rising order, from Weak as 0 to Strong as 2.
 */
using System.Runtime.CompilerServices;

internal enum SignalStrength : int
{
	Weak = 0,
	Fair = 1,
	Strong = 2
}
