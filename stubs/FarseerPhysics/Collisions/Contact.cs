// A small replacement for Farseer Physics 2.x: the contacts handed to collision handlers.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>
    /// Told of an overlap between g1 (the shape whose handler this is) and g2. Returning false
    /// lets the pair pass through each other in this Update.
    /// </summary>
    public delegate bool CollisionEventHandler(Geom g1, Geom g2, ContactList contactList);

    /// <summary>
    /// One point where two shapes touch.
    /// </summary>
    public class Contact
    {
        private readonly Vector2 position;

        internal Contact(Vector2 position)
        {
            this.position = position;
        }

        /// <summary>
        /// World point on the surface of the shape the circle ran into.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
        }
    }

    /// <summary>
    /// The contacts of one overlapping pair.
    /// </summary>
    public class ContactList : List<Contact>
    {
    }
}
