/*
 * Edits the list of levels. NavigateTo loads every level, replaces each Name with its translation
 * and exposes the result in Levels, so it must run before any command. The add command appends a
 * removable, renamable level, and the remove command drops levels whose CanBeRemoved is true. Save
 * compares the edited list by Id with a fresh repository read. Levels with an empty Id are added,
 * those whose translated names differ are updated, and those no longer in Levels are removed. It
 * then navigates to "AnyView".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using CV;
using CV.MVVM;
using CV.Localization;

using TELTALIA.DataAccess;
using TELTALIA.Models;

namespace TELTALIA
{
	public class EditLevelsViewModel : BaseViewModel
	{
		private LevelRepository _levelRepository;

		private ObservableCollection<Level> _levels;
		private List<Level> _deletedLevels;

		private ICommand _addLevelCommand;
		private ICommand _removeLevelCommand;
		private ICommand _saveCommand;

		private Action<string, object[]> _navigationRequest;

		public ObservableCollection<Level> Levels
		{
			get
			{
				return _levels;
			}
			set
			{
				_levels = value;
				NotifyPropertyChanged("Levels");
			}
		}

		public Localizator Localizator { get; private set; }

		public ICommand AddLevelCommand
		{
			get { return _addLevelCommand; }
		}

		public ICommand RemoveLevelCommand
		{
			get { return _removeLevelCommand; }
		}

		public ICommand SaveCommand
		{
			get { return _saveCommand; }
		}

		public EditLevelsViewModel(LevelRepository levelRepository, Localizator localizator)
		{
			_levelRepository = levelRepository;
			Localizator = localizator;

			_addLevelCommand = new BaseCommand(execute_AddLevel);
			_removeLevelCommand = new RelayCommand(execute_RemoveLevel, canExecute_RemoveLevel);
			_saveCommand = new BaseCommand(execute_Save);
		}

		public void NavigateFrom(Action navigationEnded)
		{
			// Invoked without a null check, so a null callback throws NullReferenceException.
			navigationEnded();
		}

		public void RequestNavigateFrom(Action navigateFrom)
		{
			navigateFrom();
		}

		public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
		{
			_navigationRequest = navigationRequest;

			var levelsList = new List<Level>(_levelRepository.GetAll());
			for (var i = 0; i < levelsList.Count(); i++)
			{
				// Names now hold translated text, which is why Save translates both sides before
				// comparing.
				levelsList[i].Name = Localizator.GetTranslation(levelsList[i].Name);
			}
			Levels = new ObservableCollection<Level>(levelsList);

			_deletedLevels = new List<Level>();
		}

		private void execute_AddLevel(object o)
		{
			// Save treats any level whose Id is still Guid.Empty as new and adds it.
			Levels.Add(new Level() { CanBeRemoved = true, CanBeRenamed = true});
		}

		private void execute_RemoveLevel(object o)
		{
			Level levelToRemove = o as Level;
			// IndexOf returns -1 for a level not in Levels, and RemoveAt(-1) throws
			// ArgumentOutOfRangeException.
			int index = Levels.IndexOf(levelToRemove);
			Levels.RemoveAt(index);
			// A level with an empty Id was never stored, so only persisted levels are recorded as
			// deleted.
			if (levelToRemove.Id != Guid.Empty)
			{
				_deletedLevels.Add(levelToRemove);
			}
		}

		private bool canExecute_RemoveLevel(object o)
		{
			var level = o as Level;
			// A null or non-Level parameter (no level bound yet) cannot be removed.
			if (level != null && level.CanBeRemoved)
			{
				return true;
			}
			return false;
		}

		private void execute_Save(object o)
		{
			var originalLevels = _levelRepository.GetAll();
			var addedLevels = Levels.Where(x => x.Id == Guid.Empty).ToList(); 
			// Matches by Id and compares translations on both sides. For example, a stored name
			// whose translation is "Easy" against an edited "Beginner" counts as modified. New
			// levels have no stored match and are not updated.
			var modifiedLevels = Levels.Where(x => originalLevels.Any(y => y.Id == x.Id && Localizator.GetTranslation(y.Name) != Localizator.GetTranslation(x.Name))).ToList();
			// Any stored level whose Id no longer appears in Levels is removed from the
			// repository.
			var deletedLevels = originalLevels.Where(x => !Levels.Any(y => y.Id == x.Id)).ToList();
			foreach (var level in addedLevels)
			{
				_levelRepository.Add(level);
			}
			foreach (var level in modifiedLevels)
			{
				_levelRepository.Update(level);
			}
			foreach (var level in deletedLevels)
			{
				_levelRepository.Remove(level);
			}
			_navigationRequest.Invoke("AnyView", null);
		}
	}
}
