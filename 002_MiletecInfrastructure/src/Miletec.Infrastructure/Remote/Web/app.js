// The phone page: pairs with the key Miletec shows, then speaks the host's JSON messages over one socket.
'use strict';

let words = {};
let socket = null;
let retry = null;
let books = [];
let playlists = [];

const $ = id => document.getElementById(id);

function say(key, ...values) {
  return (words[key] || key).replace(/\{(\d)\}/g, (_, i) => values[i]);
}

function item(list, text, note, onClick, on) {
  const li = document.createElement('li');
  li.textContent = text;
  if (note) {
    const small = document.createElement('small');
    small.textContent = note;
    li.appendChild(small);
  }
  if (on) li.className = 'on';
  li.onclick = onClick;
  list.appendChild(li);
  return li;
}

function banner(text) {
  $('banner').textContent = text || '';
  $('banner').hidden = !text;
}

function send(message) {
  if (socket && socket.readyState === WebSocket.OPEN) socket.send(JSON.stringify(message));
}

function showPair(problem) {
  $('app').hidden = true;
  $('pair').hidden = false;
  $('pairProblem').textContent = problem || '';
  banner('');
}

function connect() {
  clearTimeout(retry);
  socket = new WebSocket((location.protocol === 'https:' ? 'wss://' : 'ws://') + location.host + '/socket');
  socket.onopen = () => {
    banner('');
    $('pair').hidden = true;
    $('app').hidden = false;
    send({ type: 'state' });
  };
  socket.onmessage = event => {
    localStorage.setItem('paired', '1');
    receive(JSON.parse(event.data));
  };
  socket.onclose = event => {
    socket = null;
    if (event.code === 1008) {
      showPair(localStorage.getItem('paired') ? say('notPaired') : '');
      return;
    }
    banner(say('offline'));
    retry = setTimeout(connect, 2000);
  };
}

async function pair(event) {
  event.preventDefault();
  $('pairProblem').textContent = '';
  try {
    const answer = await fetch('/pair', {
      method: 'POST',
      headers: { 'Content-Type': 'application/json' },
      body: JSON.stringify({ key: $('key').value })
    });
    const message = await answer.json();
    if (message.type === 'notice') {
      $('pairProblem').textContent = say(message.message);
    } else if (message.ok) {
      $('key').value = '';
      connect();
    } else {
      $('pairProblem').textContent = say(message.hint);
    }
  } catch {
    $('pairProblem').textContent = say('offline');
  }
}

function receive(message) {
  switch (message.type) {
    case 'state': return showState(message);
    case 'songs': return showSongs($('songList'), message.songs, 'noSongs');
    case 'playlists': return showPlaylists(message.playlists);
    case 'playlist': return showPlaylist(message);
    case 'books': return showBooks(message.books);
    case 'chapter': return showChapter(message);
    case 'find': return found(message);
    case 'verses': return showVerses(message);
    case 'notice': $('bibleNote').textContent = say(message.message); return;
  }
}

function showState(state) {
  $('liveTitle').textContent = state.live ? state.title : '';
  $('livePlace').textContent = state.live ? say('slideOf', state.number, state.count) : '';
  $('liveText').textContent = state.live ? state.text : say('nothingLive');
  $('previous').disabled = $('next').disabled = !state.live;
  const list = $('slides');
  list.textContent = '';
  for (const slide of state.slides) {
    item(list, slide.text, String(slide.number), () => send({ type: 'slide', number: slide.number }),
      slide.number === state.number);
  }
}

function present(songId) {
  send({ type: 'present', id: songId, number: 1 });
  tab('live');
}

function showSongs(list, songs, none) {
  list.textContent = '';
  if (songs.length === 0) item(list, say(none));
  for (const song of songs) item(list, song.title, '', () => present(song.id));
}

function showPlaylists(lists) {
  playlists = lists;
  $('playlistBack').hidden = true;
  $('playlistName').textContent = '';
  const list = $('playlistList');
  list.textContent = '';
  if (lists.length === 0) item(list, say('noPlaylists'));
  for (const playlist of lists) {
    item(list, playlist.name, say('songCount', playlist.songCount), () => send({ type: 'playlist', id: playlist.id }));
  }
}

function showPlaylist(message) {
  const playlist = playlists.find(p => p.id === message.id);
  $('playlistName').textContent = playlist ? playlist.name : '';
  $('playlistBack').hidden = false;
  showSongs($('playlistList'), message.songs, 'emptyPlaylist');
}

function bibleList(heading, back) {
  $('bibleHeading').textContent = heading;
  $('bibleBack').hidden = !back;
  $('bibleBack').onclick = back;
  const list = $('bibleList');
  list.textContent = '';
  list.className = 'list';
  return list;
}

function showBooks(list) {
  books = list;
  const shown = bibleList('', null);
  for (const book of books) item(shown, book.name, '', () => showChapters(book));
}

function showChapters(book) {
  const list = bibleList(book.name, () => showBooks(books));
  list.className = 'list grid';
  for (let chapter = 1; chapter <= book.chapterCount; chapter++) {
    item(list, String(chapter), '', () => send({ type: 'chapter', book: book.number, chapter }));
  }
}

function showChapter(chapter) {
  const book = books.find(b => b.number === chapter.book);
  const list = bibleList(chapter.bookName + ' ' + chapter.number, book ? () => showChapters(book) : null);
  for (const verse of chapter.verses) {
    item(list, verse.text, String(verse.number), () => showVerse(chapter.book, chapter.number, verse.number));
  }
}

function showVerse(book, chapter, verse) {
  send({ type: 'verse', book, chapter, verse });
  tab('live');
}

function found(answer) {
  $('bibleNote').textContent = '';
  if (answer.go) {
    showVerse(answer.book, answer.chapter, answer.verse);
  } else if (answer.ok) {
    send({ type: 'chapter', book: answer.book, chapter: answer.chapter || 1 });
  } else {
    // Not a reference: look for the words in the verses instead, and keep the reason for when none match.
    $('bibleNote').dataset.hint = answer.hint;
    send({ type: 'verses', query: answer.query });
  }
}

function showVerses(result) {
  const list = bibleList(result.total > result.verses.length
    ? say('versesFound', result.verses.length, result.total) : '', () => showBooks(books));
  if (result.verses.length === 0) {
    $('bibleNote').textContent = $('bibleNote').dataset.hint || say('noVerses');
  }
  $('bibleNote').dataset.hint = '';
  for (const verse of result.verses) {
    item(list, verse.text, verse.reference, () => showVerse(verse.book, verse.chapter, verse.number));
  }
}

function tab(name) {
  for (const button of document.querySelectorAll('nav button')) {
    button.classList.toggle('on', button.dataset.tab === name);
  }
  for (const section of document.querySelectorAll('.tab')) section.hidden = section.id !== name;
  if (name === 'playlists') send({ type: 'playlists' });
  if (name === 'bible' && books.length === 0) send({ type: 'books' });
}

async function start() {
  try {
    words = await (await fetch('/strings.json')).json();
  } catch {
    words = {};
  }
  document.documentElement.lang = words.lang || 'en';
  document.documentElement.dir = words.dir || 'ltr';
  document.title = say('title');
  for (const node of document.querySelectorAll('[data-text]')) node.textContent = say(node.dataset.text);
  for (const node of document.querySelectorAll('[data-hint]')) node.placeholder = say(node.dataset.hint);

  for (const button of document.querySelectorAll('nav button')) button.onclick = () => tab(button.dataset.tab);
  $('pairForm').onsubmit = pair;
  $('previous').onclick = () => send({ type: 'step', do: 'previous' });
  $('next').onclick = () => send({ type: 'step', do: 'next' });
  $('playlistBack').onclick = () => send({ type: 'playlists' });
  let typing = null;
  $('songQuery').oninput = () => {
    clearTimeout(typing);
    typing = setTimeout(() => send({ type: 'search', query: $('songQuery').value }), 250);
  };
  $('findForm').onsubmit = event => {
    event.preventDefault();
    const query = $('findQuery').value.trim();
    if (query) send({ type: 'find', query });
  };
  tab('live');
  connect();
}

start();
