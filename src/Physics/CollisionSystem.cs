using Microsoft.Xna.Framework;

namespace thaums.Physics
{
    class CollisionSystem : System<ICollidable>
    {
        public CollisionSystem(GameState game)
            : base(game)
        {
        }

        public override void Update(Elapse delta)
        {
            // If debugging, clear pixel collision visual bounds list.
            if (State.DebugOverlay)
                State.Stats.CollisionPixelBounds.Clear();

            // Build a list of hit boxes corresponding to the index of the entity.
            Rectangle[] hitBoxes = new Rectangle[Entities.Count];
            for (int i = 0; i < Entities.Count; i++)
            {
                // Hit boxes are built once per frame, so they ignore any movement made during this
                // pass.
                hitBoxes[i] = new Rectangle((int)Entities[i].Location.X, (int)Entities[i].Location.Y,
                    Entities[i].Size.X, Entities[i].Size.Y);
                // Flags are shifted before the tests so the previous frame's result stays
                // readable.
                Entities[i].CollidedLastFrame = Entities[i].CollidedThisFrame;
                Entities[i].CollidedThisFrame = false;
                Entities[i].Collisions.Clear();
            }

            int numBBTests = 0;
            int numPPTests = 0;

            // For every entity in the game, check if it collides with at
            // least one other collidable early if it uses pixel perfect collision.
            for (int i = 0; i < Entities.Count; i++)
            {
                for (int c = 0; c < Entities.Count; c++)
                {
                    // Skip self, and a pair already recorded from the other side.
                    if (i == c || Entities[i].Collisions.Any(x => x.Target == Entities[c]))
                        continue;

                    // Only allow collisions between A=>T and A<=>C pairs.
                    // "Characters don't collide against each other".
                    if ((Entities[i].CollidesWithTerrain && Entities[c].IsTerrain)
                        || (Entities[i].CollidesWithCharacters && Entities[c].IsCharacter))
                    {
                        // Defer to collision tests.
                        TestResult test = CollisionTests.Collides(Entities[i], Entities[c],
                            hitBoxes[i], hitBoxes[c]);

                        // Record collision test #
                        if (State.DebugOverlay)
                        {
                            switch (test.Test)
                            {
                                case TestType.BoundingBox:
                                    numBBTests++;
                                    break;
                                case TestType.PerPixel:
                                    numPPTests++;

                                    // Show pixel visual.
                                    State.Stats.CollisionPixelBounds.Add(test.Intersection);
                                    break;
                            }
                        }

                        if (test.Collided)
                        {
                            Entities[i].CollidedThisFrame = true;
                            Entities[c].CollidedThisFrame = true;
                            Entities[i].Collisions.Add(new Collision()
                            {
                                Target = Entities[c],
                                Intersection = test.Intersection,
                            });
                            Entities[c].Collisions.Add(new Collision()
                            {
                                Target = Entities[i],
                                Intersection = test.Intersection,
                            });
                        }
                    }
                }
            }

            // Record bounding box tests / pixel tests limits.
            if (State.DebugOverlay)
            {
                State.Stats.CollisionBoundingBoxCount = numBBTests;
                State.Stats.CollisionPerPixelCount = numPPTests;
            }
        }
    }
}
