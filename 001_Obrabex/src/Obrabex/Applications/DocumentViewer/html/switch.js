/* The host's entry points (called through InvokeScript) over the pdf.js viewer; the host is told
   of pages through window.external. */
(function (window, document) {
  'use strict';

  var PDFJS = window.PDFJS;
  var SCALE_DELTA = 1.1, MIN_SCALE = 0.25, MAX_SCALE = 10, BLUR_RADIUS = 20;
  var RENDERING_FINISHED = 3, FIND_NOTFOUND = 1;

  var container = document.getElementById('viewerContainer');
  var findBar = document.getElementById('findbar');
  var findInput = document.getElementById('findInput');
  var findResult = document.getElementById('findResult');
  var eventBus = new PDFJS.EventBus();
  var linkService = new PDFJS.PDFLinkService({ eventBus: eventBus });
  var viewer = new PDFJS.PDFViewer({ container: container, eventBus: eventBus, linkService: linkService });
  var findController = new PDFJS.PDFFindController({ pdfViewer: viewer });
  var progress = new PDFJS.ProgressBar('#loadingBar', {});
  var loadingTask = null, destination = null, scaleValue = 'auto';
  var watermarkText = '', blurred = false;

  linkService.setViewer(viewer);
  viewer.setFindController(findController);

  function host(name, value) {
    try {
      window.external[name](value);
    } catch (e) { }
  }

  function drawWatermark(canvas) {
    if (!watermarkText)
      return;
    var ctx = canvas.getContext('2d'), w = canvas.width, h = canvas.height;
    var diagonal = Math.sqrt(w * w + h * h), size = Math.max(12, Math.round(w / 24));
    ctx.save();
    ctx.setTransform(1, 0, 0, 1, 0, 0);
    ctx.globalAlpha = 0.2;
    ctx.fillStyle = '#000';
    ctx.font = size + 'px sans-serif';
    var line = new Array(Math.ceil(diagonal / (ctx.measureText(watermarkText).width || 1)) + 1).join(watermarkText);
    ctx.translate(w / 2, h / 2);
    ctx.rotate(-Math.PI / 4);
    for (var y = -diagonal / 2; y < diagonal / 2; y += size * 4)
      ctx.fillText(line, -diagonal / 2, y);
    ctx.restore();
  }

  // The unblurred pixels are kept on the canvas so that blur can be turned off without a re-render.
  function blurCanvas(canvas) {
    if (canvas.plainImage)
      return;
    canvas.plainImage = canvas.getContext('2d').getImageData(0, 0, canvas.width, canvas.height);
    window.StackBlur.canvasRGB(canvas, 0, 0, canvas.width, canvas.height, BLUR_RADIUS);
  }

  function unblurCanvas(canvas) {
    if (canvas.plainImage) {
      canvas.getContext('2d').putImageData(canvas.plainImage, 0, 0);
      canvas.plainImage = null;
    }
  }

  function eachRenderedCanvas(action) {
    for (var i = 0; i < viewer.pagesCount; i++) {
      var page = viewer.getPageView(i);
      if (page.canvas && page.renderingState === RENDERING_FINISHED)
        action(page.canvas);
    }
  }

  function applyScale(value) {
    scaleValue = value;
    viewer.currentScaleValue = value;
  }

  function find(command, previous) {
    findController.executeCommand(command, {
      query: findInput.value, caseSensitive: false, phraseSearch: true, highlightAll: true, findPrevious: previous
    });
  }

  eventBus.on('pagesinit', function () {
    viewer.currentScaleValue = scaleValue;
    if (destination)
      linkService.setHash(destination);
  });
  eventBus.on('pagechanging', function (e) {
    host('SetCurrentPage', e.pageNumber);
  });
  eventBus.on('pagerendered', function (e) {
    var canvas = viewer.getPageView(e.pageNumber - 1).canvas;
    if (e.cssTransform || !canvas)
      return;
    drawWatermark(canvas);
    if (blurred)
      blurCanvas(canvas);
  });

  findInput.addEventListener('input', function () { find('find', false); });
  findInput.addEventListener('keydown', function (e) {
    if (e.keyCode === 13)
      find('findagain', e.shiftKey);
  });
  findController.onUpdateResultsCount = function (count) {
    findResult.textContent = count ? count + ' found' : '';
  };
  findController.onUpdateState = function (state) {
    if (state === FIND_NOTFOUND)
      findResult.textContent = 'Not found';
  };

  window.loadWorkerScript = function (uri) {
    PDFJS.workerSrc = uri;
  };

  window.loadPdfDocument = function (base64, dest) {
    var previous = loadingTask;
    destination = dest || null;
    findController.reset();
    progress.show();
    progress.percent = 0;
    loadingTask = PDFJS.getDocument({ data: window.atob(base64) });
    loadingTask.onProgress = function (p) {
      if (p.total)
        progress.percent = 100 * p.loaded / p.total;
    };
    loadingTask.promise.then(function (pdf) {
      progress.hide();
      viewer.setDocument(pdf);
      linkService.setDocument(pdf, null);
      if (previous)
        previous.destroy();
      host('SetPageCount', pdf.numPages);
      host('SetCurrentPage', 1);
    }, function (reason) {
      progress.hide();
      host('Trace', 'Failed to load the document: ' + (reason && reason.message ? reason.message : reason));
    });
  };

  window.zoomIn = function () {
    applyScale(Math.min(MAX_SCALE, Math.ceil((viewer.currentScale * SCALE_DELTA).toFixed(2) * 10) / 10));
  };

  window.zoomOut = function () {
    applyScale(Math.max(MIN_SCALE, Math.floor((viewer.currentScale / SCALE_DELTA).toFixed(2) * 10) / 10));
  };

  window.setScale = function (scale) {
    applyScale(scale);
  };

  window.nextPage = function () {
    if (viewer.currentPageNumber < viewer.pagesCount)
      viewer.currentPageNumber++;
  };

  window.prevPage = function () {
    if (viewer.currentPageNumber > 1)
      viewer.currentPageNumber--;
  };

  window.selectPage = function (pageNumber) {
    viewer.currentPageNumber = parseInt(pageNumber, 10);
  };

  // Takes effect on the pages rendered after it; the host sets it before loading a document.
  window.setWatermarkText = function (text) {
    watermarkText = text || '';
  };

  window.setDocumentBlur = function (flag) {
    blurred = flag === '1';
    container.className = blurred ? 'blurred' : '';
    eachRenderedCanvas(blurred ? blurCanvas : unblurCanvas);
  };

  window.openFindBar = function () {
    findBar.className = '';
    findInput.focus();
    findInput.select();
  };

  window.closeFindBar = function () {
    findBar.className = 'hidden';
    findController.active = false;
    for (var i = 0; i < viewer.pagesCount; i++) {
      var textLayer = viewer.getPageView(i).textLayer;
      if (textLayer)
        textLayer.updateMatches();
    }
  };
})(window, document);
