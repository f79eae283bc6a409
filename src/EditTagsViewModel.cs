using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using CV.MVVM;

using TELTALIA.DataAccess;
using TELTALIA.Models;

namespace TELTALIA
{
	/// <summary>
	/// Edits the tag list in memory, as EditLevelsViewModel does for levels; nothing is written to
	/// the repository until Save runs. Its window has no buttons of its own, so Save and Close
	/// both close it.
	/// </summary>
	public class EditTagsViewModel : BaseViewModel
	{
		private TagRepository _tagRepository;

		private ObservableCollection<Tag> _tags;

		private Action<string, object[]> _navigationRequest;

		public ObservableCollection<Tag> Tags
		{
			get
			{
				return _tags;
			}
			set
			{
				_tags = value;
				NotifyPropertyChanged("Tags");
			}
		}

		public ICommand AddTagCommand { get; private set; }
		public ICommand RemoveTagCommand { get; private set; }
		public ICommand SaveCommand { get; private set; }
		public ICommand CloseCommand { get; private set; }

		public EditTagsViewModel(TagRepository tagRepository)
		{
			_tagRepository = tagRepository;

			AddTagCommand = new BaseCommand(execute_AddTag);
			RemoveTagCommand = new BaseCommand(execute_RemoveTag);
			SaveCommand = new BaseCommand(execute_Save);
			CloseCommand = new BaseCommand(execute_Close);
		}

		public void NavigateFrom(Action navigationEnded)
		{
			navigationEnded();
		}

		public void RequestNavigateFrom(Action navigateFrom)
		{
			navigateFrom();
		}

		public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
		{
			_navigationRequest = navigationRequest;
			Tags = new ObservableCollection<Tag>(_tagRepository.GetAll());
		}

		private void execute_AddTag(object o)
		{
			// A new tag keeps an empty Id, which is how Save recognises it as added.
			Tags.Add(new Tag());
		}

		private void execute_RemoveTag(object o)
		{
			Tags.Remove(o as Tag);
		}

		private void execute_Save(object o)
		{
			var originalTags = _tagRepository.GetAll().ToList();
			var addedTags = Tags.Where(x => x.Id == Guid.Empty).ToList();
			var modifiedTags = Tags.Where(x => originalTags.Any(y => y.Id == x.Id && y.Name != x.Name)).ToList();
			var deletedTags = originalTags.Where(x => !Tags.Any(y => y.Id == x.Id)).ToList();
			foreach (var tag in addedTags)
			{
				_tagRepository.Add(tag);
			}
			foreach (var tag in modifiedTags)
			{
				_tagRepository.Update(tag);
			}
			foreach (var tag in deletedTags)
			{
				_tagRepository.Remove(tag);
			}
			_navigationRequest("AnyView", null);
		}

		private void execute_Close(object o)
		{
			_navigationRequest("AnyView", null);
		}
	}
}
