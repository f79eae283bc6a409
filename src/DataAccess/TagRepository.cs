/*
 * Stores tags in the synchronized Tag table, mapping each Tag to its row with TagMapper for every
 * read and write through the SynchronizationService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqliteExtensions.Synchronization;
using TELTALIA.Models;
using TELTALIA.Models.Mappers;

namespace TELTALIA.DataAccess
{
    public class TagRepository
    {
        private SynchronizationService _syncService;
        private TagMapper _tagMapper;

        public TagRepository(SynchronizationService syncService)
        {
            _syncService = syncService;
            _tagMapper = new TagMapper();
        }

        /// <summary>
        /// In the order they were added.
        /// </summary>
        public IEnumerable<Tag> GetAll()
        {
            return _syncService.Query<Models.Queryable.Tag>("SELECT * FROM Tag ORDER BY rowid")
                .Select(x => _tagMapper.ToEntity(x)).ToList();
        }

        /// <summary>
        /// The tag gets a new id before it is inserted.
        /// </summary>
        public void Add(Tag tag)
        {
            // The caller's tag is changed in place, so after Add it carries the id that was
            // stored, and any id it had before is discarded.
            tag.Id = Guid.NewGuid();
            _syncService.Insert(_tagMapper.ToQueryable(tag));
        }

        public void Update(Tag tag)
        {
            _syncService.Update(_tagMapper.ToQueryable(tag));
        }

        public void Remove(Tag tag)
        {
            _syncService.Delete(_tagMapper.ToQueryable(tag));
        }
    }
}
