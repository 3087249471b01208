// Shell of the DrareRen MD Viewer: shows what MainWindow posts and posts the user's actions back.
'use strict';

const $ = id => document.getElementById(id);
const webview = window.chrome.webview;
const post = message => webview.postMessage(message);
const article = document.querySelector('article.markdown-body');
const darkScheme = matchMedia('(prefers-color-scheme: dark)');
const view = { theme: 'auto', zoom: 1, tocVisible: true, contentWidth: 'normal' };
let plainText = false;

// ---------------------------------------------------------------------
// View settings
// ---------------------------------------------------------------------

function effectiveTheme() {
  return view.theme === 'auto' ? (darkScheme.matches ? 'dark' : 'light') : view.theme;
}

function applyView() {
  const theme = effectiveTheme();
  document.documentElement.dataset.theme = theme;
  $('hljs-theme').href = `vendor/hljs-${theme}.css`;
  $('theme').value = view.theme;
  $('doc').style.zoom = view.zoom;
  $('zoom-reset').textContent = Math.round(view.zoom * 100) + ' %';
  $('toc').hidden = !view.tocVisible || plainText;
  $('toc-toggle').classList.toggle('active', view.tocVisible);
  $('content-width').value = view.contentWidth;
  $('doc').dataset.width = view.contentWidth;
}

function changeView(change) {
  Object.assign(view, change);
  applyView();
  post({ type: 'settings', ...change });
}

function zoomBy(step) {
  const zoom = Math.round((view.zoom + step) * 10) / 10;
  changeView({ zoom: Math.min(2.5, Math.max(0.5, zoom)) });
}

darkScheme.addEventListener('change', applyView);
$('theme').onchange = e => changeView({ theme: e.target.value });
$('content-width').onchange = e => changeView({ contentWidth: e.target.value });
$('toc-toggle').onclick = () => changeView({ tocVisible: !view.tocVisible });
$('zoom-out').onclick = () => zoomBy(-0.1);
$('zoom-in').onclick = () => zoomBy(0.1);
$('zoom-reset').onclick = () => changeView({ zoom: 1 });

// ---------------------------------------------------------------------
// Start screen: recent files and About
// ---------------------------------------------------------------------

function element(tag, text, className) {
  const el = document.createElement(tag);
  if (text != null) el.textContent = text;
  if (className) el.className = className;
  return el;
}

function showRecent(recent) {
  $('recent').replaceChildren(...recent.map(file => {
    const item = element('li', null, file.exists ? '' : 'missing');
    const open = element('button', file.name, 'recent-open');
    open.append(element('small', file.exists ? file.folder : file.folder + ' (nicht gefunden)'));
    open.title = file.path;
    open.onclick = () => post({ type: 'openPath', path: file.path });
    const remove = element('button', '×', 'recent-remove');
    remove.title = 'Aus der Liste entfernen';
    remove.onclick = () => post({ type: 'removeRecent', path: file.path });
    item.append(open, remove);
    return item;
  }));
  $('clear-recent').hidden = recent.length === 0;
}

function externalLink(text, url) {
  const link = element('a', text);
  link.href = url;
  link.onclick = e => { e.preventDefault(); post({ type: 'openExternal', url }); };
  return link;
}

function showAbout(about) {
  $('about').replaceChildren(
    element('strong', `${about.name} ${about.version}`), element('br'),
    about.copyright, element('br'), element('br'),
    about.company, element('br'), about.street, element('br'),
    about.city, element('br'), about.country, element('br'), element('br'),
    'Telefon: ' + about.phone, element('br'),
    'E-Mail: ', externalLink(about.email, 'mailto:' + about.email), element('br'),
    'Web: ', externalLink(about.website, about.website));
}

$('clear-recent').onclick = () => post({ type: 'clearRecent' });

// ---------------------------------------------------------------------
// Document
// ---------------------------------------------------------------------

function scrollToAnchor(anchor) {
  const target = anchor ? document.getElementById(anchor) : null;
  if (target) target.scrollIntoView();
  else $('doc').scrollTop = 0;
}

function formatSize(bytes) {
  return bytes < 1024 ? `${bytes} B` : `${(bytes / 1024).toLocaleString('de-DE', { maximumFractionDigits: 1 })} KB`;
}

function showToc() {
  $('toc').replaceChildren(...[...article.querySelectorAll('h1[id], h2[id], h3[id]')].map(heading => {
    const link = element('a', heading.textContent, 'toc-' + heading.tagName.toLowerCase());
    link.href = '#' + heading.id;
    link.onclick = e => { e.preventDefault(); heading.scrollIntoView(); };
    return link;
  }));
}

function showDocument(doc) {
  const scrollTop = $('doc').scrollTop;
  hideError();
  document.body.classList.add('has-doc');
  plainText = doc.plainText;

  article.innerHTML = doc.html;
  for (const el of article.querySelectorAll('[src], [href]')) {
    const attribute = el.hasAttribute('src') ? 'src' : 'href';
    const value = el.getAttribute(attribute);
    if (!value.startsWith('#')) {
      try { el.setAttribute(attribute, new URL(value, doc.baseUrl).href); } catch { /* left as written */ }
    }
  }
  for (const code of article.querySelectorAll('pre > code')) code.classList.add('hljs');

  $('doc-title').textContent = doc.title ?? doc.fileName;
  $('doc-title').title = doc.path;
  $('status-text').textContent =
    `${doc.words.toLocaleString('de-DE')} Wörter · ${formatSize(doc.size)} · Geändert am ${doc.modified}`;
  $('front-matter').hidden = doc.frontMatter == null;
  $('front-matter').querySelector('pre').textContent = doc.frontMatter ?? '';
  showToc();
  applyView();

  if (doc.preserveScroll) $('doc').scrollTop = scrollTop;
  else scrollToAnchor(doc.anchor);
}

function closeDocument() {
  document.body.classList.remove('has-doc');
  article.replaceChildren();
  $('toc').replaceChildren();
  $('doc-title').textContent = $('status-text').textContent = '';
}

article.addEventListener('click', e => {
  const link = e.target.closest('a[href]');
  if (!link) return;
  const href = link.getAttribute('href');
  if (href.startsWith('#')) {
    e.preventDefault();
    scrollToAnchor(decodeURIComponent(href.slice(1)));
  } else if (!link.href.startsWith('file:')) {
    e.preventDefault();
    post({ type: 'link', href: link.href });
  }
});

// ---------------------------------------------------------------------
// Notices
// ---------------------------------------------------------------------

function showError(title, detail) {
  $('error-title').textContent = title;
  $('error-detail').textContent = detail ?? '';
  $('error').hidden = false;
}

function hideError() { $('error').hidden = true; }

function showToast(text, kind) {
  const toast = element('div', text, 'toast ' + (kind ?? 'info'));
  $('toasts').append(toast);
  setTimeout(() => toast.remove(), 3000);
}

$('error-close').onclick = hideError;

// ---------------------------------------------------------------------
// Toolbar, drag & drop and the host's messages
// ---------------------------------------------------------------------

for (const button of document.querySelectorAll('[data-msg]'))
  button.onclick = () => post({ type: button.dataset.msg });

$('export-pdf').onclick = () => { $('export-pdf').disabled = true; post({ type: 'exportPdf' }); };
$('export-html').onclick = () => post({ type: 'exportHtml', html: article.innerHTML, theme: effectiveTheme() });

document.addEventListener('dragover', e => e.preventDefault());
document.addEventListener('drop', e => {
  e.preventDefault();
  if (e.dataTransfer.files.length > 0)
    webview.postMessageWithAdditionalObjects({ type: 'dropFiles' }, e.dataTransfer.files);
});

webview.addEventListener('message', e => {
  const message = e.data;
  switch (message.type) {
    case 'settings':
      Object.assign(view, {
        theme: message.theme, zoom: message.zoom,
        tocVisible: message.tocVisible, contentWidth: message.contentWidth
      });
      applyView();
      showRecent(message.recent);
      showAbout(message.about);
      break;
    case 'document': showDocument(message); break;
    case 'closed': closeDocument(); break;
    case 'scrollTo': scrollToAnchor(message.anchor); break;
    case 'error': showError(message.title, message.detail); break;
    case 'toast': showToast(message.text, message.kind); break;
    case 'busy':
      $('busy').textContent = message.text ?? '';
      $('busy').hidden = message.text == null;
      break;
    case 'printDone': $('export-pdf').disabled = false; break;
  }
});

applyView();
post({ type: 'ready' });
