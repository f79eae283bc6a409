/*
 * Converts a Scene to and from its row, with the id stored as a Guid string and the type and flags
 * as integers.
 */
using System;

namespace TELTALIA.Models.Mappers
{
    public class SceneMapper
    {
        public Scene ToEntity(Queryable.Scene dbScene)
        {
            return new Scene
            {
                Id = new Guid(dbScene.id),
                Name = dbScene.name,
                Description = dbScene.description,
                Keypoints = dbScene.keypoints,
                Type = (SceneType)dbScene.type,
                Flags = (SceneFlags)dbScene.flags,
                IsHidden = dbScene.is_hidden
            };
        }

        /// <summary>
        /// Type and Flags are written as their underlying integers and cast back on reading, which
        /// does not check that the number names a defined value.
        /// </summary>
        public Queryable.Scene ToQueryable(Scene scene)
        {
            return new Queryable.Scene
            {
                id = scene.Id.ToString(),
                name = scene.Name,
                description = scene.Description,
                keypoints = scene.Keypoints,
                type = (int)scene.Type,
                flags = (int)scene.Flags,
                is_hidden = scene.IsHidden
            };
        }
    }
}
