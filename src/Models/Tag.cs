/*
 * Tag model with a Guid identifier and a name, converted by TagMapper.
 */
using System;

namespace TELTALIA.Models
{
    public class Tag
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
