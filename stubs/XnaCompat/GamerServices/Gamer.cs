// Stands in for XNA 3.1's Gamer and GamerCollection<T> (Microsoft.Xna.Framework.GamerServices), the
// players of the Xbox sign-in host service: a plain stand-in. A gamer has a gamertag and a Tag for the
// game's own data; the signed-in gamers, the friends and the network gamers derive from it.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        readonly string gamertag;

        protected Gamer(string gamertag)
        {
            this.gamertag = gamertag;
        }

        public string Gamertag { get { return gamertag; } }

        /// <summary>The game's own data for this gamer.</summary>
        public object Tag { get; set; }

        /// <summary>The signed-in gamers; a gamer, once signed in, stays for the whole run.</summary>
        public static GamerCollection<SignedInGamer> SignedInGamers { get { return SignedInGamer.All; } }
    }

    /// <summary>A read-only view of the gamers in the list it wraps.</summary>
    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> gamers)
            : base(gamers)
        {
        }
    }
}
