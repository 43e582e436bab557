using System;

namespace BriveRa.Extensions
{
	/// <summary>
	/// Méthodes d'extension nécessitant le using de "System.Math".
	/// </summary>
	internal static class NumericExtensions
	{
		/// <summary>
		/// Restreindre <see cref="self" /> dans les limites de <see cref="min" /> et <see cref="max" />.
		/// </summary>
		/// <param name="self">La valeur à restreindre</param>
		/// <param name="min">Valeur minimale</param>
		/// <param name="max">Valeur maximale</param>
		/// <returns>Retourne <see cref="self" />.</returns>
		public static double Clamp(this double self, double min, double max)
		{
			// If min is greater than max, the result is always max.
			return Math.Min(max, Math.Max(self, min));
		}

		/// <summary>
		/// Restreindre <see cref="self" /> dans les limites de <see cref="min" /> et <see cref="max" />.
		/// </summary>
		/// <param name="self">La valeur à restreindre</param>
		/// <param name="min">Valeur minimale</param>
		/// <param name="max">Valeur maximale</param>
		/// <returns>Retourne <see cref="self" />.</returns>
		public static int Clamp(this int self, int min, int max)
		{
			return Math.Min(max, Math.Max(self, min));
		}
	}
}
