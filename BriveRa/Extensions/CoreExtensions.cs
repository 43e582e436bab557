using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BriveRa.Extensions
{
	/// <summary>
	/// Méthodes d'extension pour les types standards et custom.
	/// </summary>
	[SuppressMessage("ReSharper", "StyleCop.SA1649")]
	public static class CoreExtensions
	{
		/// <summary>
		/// Restreindre <see cref="val" /> dans les limites de <see cref="min" /> et <see cref="max" />.
		/// </summary>
		/// <typeparam name="T">Un type comparable</typeparam>
		/// <param name="val">La valeur à restreindre</param>
		/// <param name="min">Valeur minimale</param>
		/// <param name="max">Valeur maximale</param>
		/// <returns>Retourne <see cref="val" />.</returns>
		public static T Clamp<T>(this T val, T min, T max)
			where T : IComparable<T>
		{
			if (val.CompareTo(min) < 0)
			{
				return min;
			}

			if (val.CompareTo(max) > 0)
			{
				return max;
			}

			return val;
		}

		/// <summary>
		/// Lire un HttpContent en tant que T.
		/// C'est un wrapper de Newtonsoft.Json.JsonConvert.DeserializeObject
		/// </summary>
		/// <param name="content">Le HttpContent</param>
		/// <typeparam name="T">Type de classe souhaité</typeparam>
		/// <returns>Tâche retournant le contenu désérialisé.</returns>
		public static async Task<T> ReadAsAsync<T>(this HttpContent content)
		{
			// Content that is empty or the literal null deserialises to default(T). Malformed JSON
			// makes JsonConvert throw.
			var str = await content.ReadAsStringAsync();
			return JsonConvert.DeserializeObject<T>(str);
		}
	}
}
